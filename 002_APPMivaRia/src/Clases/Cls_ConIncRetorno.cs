/*
 * Bundles a list of header strings with a list of Cls_ConsultaIncidencia records. Both lists start
 * null.
 */
using System;
using System.Collections.Generic;

namespace APP_MivaRia.Clases
{
    public class Cls_ConIncRetorno
    {
        public IList<String> ListaCabeceras { get; set; }
        public IList<Cls_ConsultaIncidencia> ListaIncidencias { get; set; }
    }
}
