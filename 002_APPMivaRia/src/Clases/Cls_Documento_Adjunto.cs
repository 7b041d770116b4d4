/*
 * Holds three strings: Base64Doc, NomDoc and Ambito. No content or encoding is checked here.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_Documento_Adjunto
    {
        public string Base64Doc { get; set; }
        public string NomDoc { get; set; }
        public string Ambito { get; set; }
    }
}
