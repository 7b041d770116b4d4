/*
 * Plain data holder with two string codes, three integer keys and a Titulo/Valor text pair. It has
 * no behavior.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_Ayuda
    {
        public string Pla_Cod { get; set; }
        public string Cap_Cod { get; set; }
        public int Apartat_Cod { get; set; }
        public int Linea { get; set; }
        public int Item_Cod { get; set; }
        public string Titulo { get; set; }
        public string Valor { get; set; }
    }
}
