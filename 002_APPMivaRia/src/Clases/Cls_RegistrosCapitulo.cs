/*
 * Defines a chapter record row and the incidence record it can link to.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_RegistrosCapitulo
    {
        public string Codigo { get; set; }
        public string Descrip { get; set; }
        public int TipoValor { get; set; }
        /// <summary>
        /// Defaults to an empty string rather than null, so a new record that is never filled still
        /// has a value.
        /// </summary>
        public string Valor { get; set; } = "";
        public string InfoCod { get; set; }
        public string Rango { get; set; }
        public Cls_Registro_Incidencia Incidencia { get; set; }
    }
    public class Cls_Registro_Incidencia
    {
        public string Codigo { get; set; }
        public string Accion_Correctora { get; set; }
        public int Tipo_Incidencia { get; set; }
        public string Observaciones { get; set; }
        /// <summary>
        /// Empty string means no photo was attached, rather than null.
        /// </summary>
        public string Foto_Incidencia { get; set; } = "";
        
    } 
}
