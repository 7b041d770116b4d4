/*
 * Holds three strings: a code, a description and a value.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_Tabla_Infogen
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public string Valor { get; set; }
    }
}
