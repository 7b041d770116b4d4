/*
 * Holds two DateTime values, two integer codes and two text fields. A DateTime left unset stays at
 * DateTime.MinValue rather than null.
 */
using System;

namespace APP_MivaRia.Clases
{
    public class Cls_Incidencia
    {
        public DateTime FecIncidencia { get; set; }
        public DateTime FecCierre { get; set; }
        public int TipoIncidencia { get; set; }
        public int TipoAccion { get; set; }
        public string Observaciones { get; set; }
        public string ObservacionesFinales { get; set; }
    }
}
