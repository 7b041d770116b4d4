/*
 * Groups a list of header records with a list of value records. Neither list is created here.
 */
using System.Collections.Generic;

namespace APP_MivaRia.Clases
{
    public class Cls_Cabeceras_Valores_Documentacion
    {
        public IList<Cls_Cabeceras_Documentacion> ListaCabeceras { get; set; }
        public IList<Cls_Valores_Documentacion> ListaValores { get; set; }
    }
}
