/*
 * Pairs an integer code with its text description.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_IntCodigo_Descripcion
    {
        public int Codigo { get; set; }
        public string Descripcion { get; set; }
    }
}
