/*
 * Keys an item by two string codes and four integers, and carries a CodError integer with a
 * DescError text alongside it.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_Item_OFFON
    {
        public string Pla_Cod { get; set; }
        public string Cap_Cod { get; set; }
        public int Apartat_Cod { get; set; }
        public int Linea { get; set; }
        public int Multi_Id { get; set; }
        public int Item_Cod { get; set; }
        public int CodError { get; set; }
        public string DescError { get; set; }
    }
}
