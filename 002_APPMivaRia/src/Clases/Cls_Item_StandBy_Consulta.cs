/*
 * Uses public fields rather than properties. Fecha is a string, so the date is held unparsed here.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_Item_StandBy_Consulta
    {
        public string Fecha;
        public string LinDesc;
        public int Multi_Id;
        public int NumPaso;
        public int Sppi_Lin;
        public string Valor;
    }
}
