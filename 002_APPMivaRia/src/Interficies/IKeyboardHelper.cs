/*
 * Contract with one parameterless method, HideKeyBoard, that implementers supply.
 */
namespace APP_MivaRia.Interficies
{
    public interface IKeyboardHelper
    {
        void HideKeyBoard();

    }
}
