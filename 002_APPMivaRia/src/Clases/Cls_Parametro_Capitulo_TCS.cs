namespace APP_MivaRia.Clases
{
    /// <summary>
    /// Clase Cls_Parametro_Capitulo_TCS
    /// </summary>
    public class Cls_Parametro_Capitulo_TCS
    {
        /// <summary>
        /// Codigo del plan
        /// </summary>
        public string Pla_Cod { get; set; }
        /// <summary>
        /// Codigo del capitulo
        /// </summary>
        public string Cap_Cod { get; set; }
        /// <summary>
        /// Codigo del parametro
        /// </summary>
        public string Param_Cod { get; set; }
        /// <summary>
        /// Valor del parametro
        /// </summary>
        public string Param_Valor { get; set; }
    }
}
