namespace APP_MivaRia.Clases
{
    /// <summary>
    /// Six members with explicit values 0 to 5, one per name.
    /// </summary>
    public enum E_ColConsultaStandBy { FECHA = 0, LINDESC = 1, VALOR = 2, MULTIID = 3, NUMPASO = 4, SPPILIN=5 };
}
