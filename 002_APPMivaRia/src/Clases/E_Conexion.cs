namespace APP_MivaRia.Clases
{
    /// <summary>
    /// Three-member enum; ONLINE, being zero, is the default value.
    /// </summary>
    public enum E_Conexion { ONLINE, OFFLINE, NODISPONIBLE };
}
