/*
 * Logged-in user record: token, user codes and descriptions, language and connection state.
 */
using System;

namespace APP_MivaRia.Clases
{
    public class Cls_Usuario
    {
        public string Token { get; set; }
        public string UsuarioCod { get; set; }
        public string UsuarioDesc { get; set; }
        public string UCS { get; set; }
        public string TCSDesc { get; set; }
        /// <summary>
        /// Stamped with the local time at construction, formatted with Variables.formatofechahora.
        /// When sqlite-net reads a row back, it overwrites this default with the stored column.
        /// </summary>
        public string dataConexio { get; set; } = DateTime.Now.ToString(Variables.formatofechahora);
        public string Idioma { get; set; }
        public int EstadoConexion { get; set; }
        public string UCSTCS { get; set; }
    }
}
