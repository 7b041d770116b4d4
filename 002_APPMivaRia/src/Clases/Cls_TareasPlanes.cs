/*
 * Row shape for one plan, including its sort order, item and incidence counts and task type.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_TareasPlanes
    {
        public string Pla_Cod { get; set; }
        public string Pla_Desc { get; set; }
        public string Pla_Ordre { get; set; }
        public string NumItems {get; set;}
        public string NumIncidencias {get; set;}
        public string TipoTarea { get; set; }
    }
}
