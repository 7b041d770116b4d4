namespace APP_MivaRia.Clases
{
    /*definim els tipus de camps el q es el enum*/
    public enum E_TipoPicker { FRAME, CORTO, CORTOSINLABEL };
}
