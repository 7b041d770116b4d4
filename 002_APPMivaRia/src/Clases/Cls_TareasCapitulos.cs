/*
 * Row shape for one chapter of a plan, including item and incidence counts and its sort order.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_TareasCapitulos
    {
        public string Pla_Cod { get; set; }
        public string Cap_Cod { get; set; }
        public string Cap_Desc { get; set; }
        public string Cap_Ordre { get; set; }
        public int Stc_Cod { get; set; }
        public string NumItems { get; set; }
        public string NumIncidencias { get; set; }
    }
    
}
