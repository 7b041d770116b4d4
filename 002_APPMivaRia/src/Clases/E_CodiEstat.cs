/*
 * Three-member status enum; CORRECTE is zero, hence any default value.
 */
namespace APP_MivaRia.Clases
{
    public enum E_CodiEstat { CORRECTE, AVIS, INCORRECTE };
}
