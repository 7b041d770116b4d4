/*
 * Pairs a string code with its text description.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_StrCodigo_Descripcion
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
    }
}
