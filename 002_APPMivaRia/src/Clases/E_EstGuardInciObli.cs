namespace APP_MivaRia.Clases
{
    /// <summary>
    /// Three-member enum; NOTIENE, implicitly zero, is what default yields.
    /// </summary>
    public enum E_EstGuardInciObli { NOTIENE, ABIERTA, CREADA };
}
