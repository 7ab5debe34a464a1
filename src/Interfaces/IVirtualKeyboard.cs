/*
 * Declares a paired show and hide keyboard contract; both operations are void and parameterless.
 */
namespace BarcodeScanner.Interfaces
{
    public interface IVirtualKeyboard
    {
        void ShowKeyboard();

        void HideKeyboard();
    }
}
