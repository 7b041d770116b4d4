/*
 * Maps a pair of string codes to one integer Ult_Fase value.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_StandByUltimasFases
    {
        public string Pla_Cod { get; set; }
        public string Cap_Cod { get; set; }
        public int Ult_Fase { get; set; }
    }
}
