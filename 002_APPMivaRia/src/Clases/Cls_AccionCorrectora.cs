/*
 * Holds an integer code paired with a description text, both settable.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_AccionCorrectora
    {
        public int Codigo { get; set; }
        public string Descripcion { get; set; }
    }
}
