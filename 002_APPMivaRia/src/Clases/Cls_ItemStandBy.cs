/*
 * A record with no behavior and no base type that shares many property names with Cls_Item. It
 * adds Data, DataReal, OK and TipoModificacion, and names its multi-id iMultiId rather than
 * Multi_Id.
 */
namespace APP_MivaRia.Clases
{
    public class Cls_ItemStandBy
    {
        public string Pla_Cod { get; set; }
        public string Cap_Cod { get; set; }
        public string FechaAlta { get; set; }
        public int Apartat_Cod { get; set; }
        public int Linea { get; set; }
        public int Item_Cod { get; set; }
        public int iMultiId { get; set; }
        public int iNumPaso { get; set; }
        public string Data { get; set; }
        public string Valor { get; set; }
        public string UserValue { get; set; }
        public string OK { get; set; }
        public int Key { get; set; }
        public string ValorContingut { get; set; }
        public string Tipo { get; set; }
        public string TituloItem { get; set; }
        public string DataReal { get; set; }
        public int Incidencia_Tipo { get; set; }
        public int Incidencia_Accion { get; set; }
        public string Incidencia_Comentario { get; set; }
        public string sImagen { get; set; }
        public string TipoModificacion { get; set; }
        /// <summary>
        /// As in Cls_Item, Colaborador defaults to an empty string, while every other string
        /// property defaults to null.
        /// </summary>
        public string Colaborador { get; set; } = "";
    }
}
