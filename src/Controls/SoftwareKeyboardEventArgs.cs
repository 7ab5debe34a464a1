using System;

namespace BarcodeScanner.Controls
{
    /// <summary>
    /// The software keyboard's new height; 0 when it is hidden.
    /// </summary>
    public class SoftwareKeyboardEventArgs : EventArgs
    {
        public SoftwareKeyboardEventArgs(double keyboardHeight)
        {
            KeyboardHeight = keyboardHeight;
        }

        public double KeyboardHeight { get; }
    }
}
