/*
 * Pairs an integer code with its description, the same shape as Cls_AccionCorrectora.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_TipoIncidencia
    {
        public int Codigo { get; set; }
        public string Descripcion { get; set; }
    }
}
