/*
 * Contract pairing two parameterless methods, BlockRotation and EnableRotation.
 */
namespace APP_MivaRia.Interficies
{
    public interface IScreenOrientation
    {

        void BlockRotation();

        void EnableRotation();
    }
}
