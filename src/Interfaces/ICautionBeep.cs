/*
 * Declares a single parameterless Play operation that returns nothing to the caller.
 */
using Xamarin.Forms;

namespace BarcodeScanner.Interfaces
{
    public interface ICautionBeep
    {
        void Play();
    }
}
