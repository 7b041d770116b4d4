/*
 * Holds three strings. Here sgc_cod is a string, unlike the integer Sgc_Cod in Cls_Item.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_Listas_SQLite
    {
        public string sgc_cod { get; set; }
        public string Valor { get; set; }
        public string Valor2 { get; set; }
    }
}
