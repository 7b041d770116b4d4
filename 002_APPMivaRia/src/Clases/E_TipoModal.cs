namespace APP_MivaRia.Clases
{
    /*definim els enum de els tipusde modales que tenim a la app i així en el codi ja directament posem uan variable q indiqui el tipus pq sigui obre el modal correcte*/
    public enum E_TipoModal { COMBO, LISTA, LISTAMULTI, POPUPDIALOG };
}
