/*
 * Pairs a string code with its description text, both settable.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_MensajesIdioma
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
    }
}
