/*
 * Bundles the plan, chapter, chapter type, item, value and subtitle for one incidence, together
 * with a Xamarin.Forms Label instance carried alongside that data.
 */
using Xamarin.Forms;

namespace APP_MivaRia.Clases
{
    public class Cls_Param_Incidencia
    {
        public Cls_StrCodigo_Descripcion Plan { get; set; }
        public Cls_StrCodigo_Descripcion Capitulo { get; set; }
        public int TipoCap { get; set; }
        public Cls_Item Registre { get; set; }
        public string Valor { get; set; }
        public string SubTitulo { get; set; }
        public Label lblResultat { get; set; }
    }
}
