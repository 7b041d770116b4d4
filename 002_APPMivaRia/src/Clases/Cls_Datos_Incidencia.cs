/*
 * Pairs a list of Cls_TipoIncidencia entries with a list of Cls_AccionCorrectora entries. Both
 * lists start null.
 */
using System.Collections.Generic;

namespace APP_MivaRia.Clases
{
    public class Cls_Datos_Incidencia
    {
        public IList<Cls_TipoIncidencia> TipoIncidencia { get; set; }
        public IList<Cls_AccionCorrectora> AccionCorrectora { get; set; }
    }
}
