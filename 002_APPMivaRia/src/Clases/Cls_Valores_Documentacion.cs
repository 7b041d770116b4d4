/*
 * Has the same four strings as Cls_Cabeceras_Documentacion but lacks its Valor-based equality, so
 * instances compare by reference.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_Valores_Documentacion
    {
        public string Pla_Cod { get; set; }
        public string Cap_Cod { get; set; }
        public string Valor { get; set; }
        public string Apartat_Cod { get; set; }
    }

   
}
