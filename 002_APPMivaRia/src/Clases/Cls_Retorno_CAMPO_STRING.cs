/*
 * Service response with a status code, a description and one string value.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_Retorno_CAMPO_STRING
    {
        public int RESP_Status { get; set; }
        public string RESP_Desc { get; set; } = "";
        public string Valor { get; set; } = "";
    }
}
