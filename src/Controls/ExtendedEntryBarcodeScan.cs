using BarcodeScanner.Interfaces;
using Xamarin.Forms;

namespace BarcodeScanner.Controls
{
    /// <summary>
    /// The scan entry of a keyboard-wedge scanner: it can take focus without showing the
    /// software keyboard. The platform's renderer sets VirtualKeyboard.
    /// </summary>
    public class ExtendedEntryBarcodeScan : Entry
    {
        public static readonly BindableProperty ShowVirtualKeyboardOnFocusProperty = BindableProperty.Create(nameof(ShowVirtualKeyboardOnFocus), typeof(bool), typeof(ExtendedEntryBarcodeScan), true);

        public bool ShowVirtualKeyboardOnFocus
        {
            get => (bool)GetValue(ShowVirtualKeyboardOnFocusProperty);
            set => SetValue(ShowVirtualKeyboardOnFocusProperty, value);
        }

        public IVirtualKeyboard VirtualKeyboard { get; set; }

        public void ShowKeyboard()
        {
            VirtualKeyboard?.ShowKeyboard();
        }

        public void HideKeyboard()
        {
            VirtualKeyboard?.HideKeyboard();
        }
    }
}
