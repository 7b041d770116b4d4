namespace APP_MivaRia.Clases
{
    /// <summary>
    /// Explicit values pin OK=0, PAUSADO=1, NOTOK=2 for any integer conversion.
    /// </summary>
    public enum E_EstadoGuardarRegistros { OK = 0, PAUSADO = 1, NOTOK = 2 };
}
