/*
 * Carries four strings and bases equality on Valor alone, ignoring the other three fields.
 */
using System;

namespace APP_MivaRia.Clases
{
    public class Cls_Cabeceras_Documentacion
    {
        public string Pla_Cod { get; set; }
        public string Cap_Cod { get; set; }
        public string Valor { get; set; }
        public string Apartat_Cod { get; set; }

        /// <summary>
        /// Hashes Valor, the same field Equals compares, so equal headers hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Valor == null ? 0 : Valor.GetHashCode();
        }
        /// <summary>
        /// Valor is compared only when the other object is exactly this type. Two headers with
        /// Valor "A" are equal even if their Cap_Cod values differ, and two headers whose Valor is
        /// null are also equal. Subclass instances and objects of other types fall back to
        /// reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj.GetType() == typeof(Cls_Cabeceras_Documentacion))
            {
                return this.Valor == ((Cls_Cabeceras_Documentacion)(obj)).Valor;
            }
            else
            {
                return base.Equals(obj);
            }
        }
    }
}
