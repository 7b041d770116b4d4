/*
 * Row shape for incidence counts grouped by plan or chapter, read back from SQL queries.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_ConsultaIncidencias
    {
        public string PlaCap_Cod { get; set; }
        public string PlaCap_Desc { get; set; }
        public string NumIncidencias { get; set; }
        public string Tipo_Cap { get; set; }
    }
}
