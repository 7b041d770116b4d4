/*
 * Holds two string codes and a description, all of them settable strings.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_Capitulo_Documentacion
    {
        public string Pla_Cod { get; set; }
        public string Cap_Cod { get; set; }
        public string Cap_Desc { get; set; }
    }
}
