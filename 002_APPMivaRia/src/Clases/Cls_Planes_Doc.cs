/*
 * Holds a string code and a description. Unlike in Cls_TipoIncidencia, the code here is a string.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_Planes_Doc
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
    }
}
