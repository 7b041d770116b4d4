/*
 * Pairs two string lists, one of headers and one of values. Both lists start null.
 */
using System;
using System.Collections.Generic;

namespace APP_MivaRia.Clases
{
    public class Cls_Cabeceras_Valores
    {
        public IList<String> ListaCabeceras { get; set; }
        public IList<string> ListaValores { get; set; }
    }
}
