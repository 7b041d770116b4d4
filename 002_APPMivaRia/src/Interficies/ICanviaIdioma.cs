/*
 * Contract with one method that receives a language as a string.
 */
namespace APP_MivaRia.Interficies
{
    public interface ICanviaIdioma
    {
        void canviaIdioma(string idioma);
    }
}
