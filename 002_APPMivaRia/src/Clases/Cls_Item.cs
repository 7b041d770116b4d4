/*
 * One wide record with no behavior, mixing string and numeric fields. Dates such as FechaAlta,
 * ProximaFecha and Incidencia_FechaCierre are kept as strings, so no date format is enforced here.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_Item
    {
        public string Pla_Cod { get; set; }
        public string Cap_Cod { get; set; }
        public string FechaAlta { get; set; }
        public int Apartat_Cod { get; set; }
        public int Linea { get; set; }
        public int Item_Cod { get; set; }
        public string Valor { get; set; }
        public int Ordre { get; set; }
        public string ValorContingut { get; set; }
        public string ProximaFecha { get; set; }
        public string IO { get; set; }
        public string Tipo { get; set; }
        /// <summary>
        /// MinValue and MaxValue are doubles that default to 0.0, whereas Valor and UserValue are
        /// strings. Nothing here keeps MinValue below MaxValue.
        /// </summary>
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public string UserValue { get; set; }
        public int Key { get; set; }
        public int Sgc_Cod { get; set; }
        public string AcCorrectoras { get; set; }
        public int Cap_Consulta { get; set; }
        public int Lin_Consulta { get; set; }
        public int Multi_Id { get; set; }
        public string sOperacion { get; set; }
        public int iNumPaso { get; set; }
        public string TituloItem { get; set; }
        public int Incidencia_Tipo { get; set; }
        public int Incidencia_Accion { get; set; }
        public string Incidencia_Comentario { get; set; }
        public string Incidencia_ObsFinales { get; set; }
        public string Incidencia_FechaCierre { get; set; }
        public string Incidencia_Estado { get; set; }
        public string sImagen { get; set; }
        /// <summary>
        /// Colaborador is the only property that starts as an empty string rather than null.
        /// Reading its length before assignment therefore needs no null check, while every other
        /// string property starts null.
        /// </summary>
        public string Colaborador { get; set; } = "";
    }
}
