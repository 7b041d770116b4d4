/*
 * A flat record made of public fields rather than properties, so code that reads only properties
 * through reflection will not see them. Any string left unset stays null, and any number left
 * unset stays zero.
 */
using System;

namespace APP_MivaRia.Clases
{
    public class Cls_ConsultaIncidencia
    {
        //Clave
        public String Pla_Cod;
        public String Cap_Cod;
        public int Item_Cod;

        public String Inc_Fecha;
        public String Inc_FechaCierre;
        public String Inc_Procedencia;
        public String Usu_Cod;
        public String Usu_Desc;
        //tipo de incidencia
        public int TipoInc_Cod;
        public String TipoInc_Desc;
        //accion correctora
        public int Ac_Cod;
        public String Ac_Desc;

        public String Inc_Obs;
        public String Inc_ImgPath;
        public String Inc_Obs2;
        public int sppi_cod;
        public int stc_cod;
        public int multiId;
        public String TCS_Desc;
        public String Pla_Desc;
        public String Cap_Desc;

        public String sii_estat;

        /// <summary>
        /// maxRang and minRang default to 0.0 when not assigned. valor is kept as a string, so it
        /// must be parsed before it can be compared with them.
        /// </summary>
        public double maxRang;
        public double minRang;
        public String valor;

    }
}
