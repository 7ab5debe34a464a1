using System;
using BarcodeScanner.Controls;

namespace BarcodeScanner.Interfaces
{
    /// <summary>
    /// Platform contract that reports the on-screen keyboard's state.
    /// </summary>
    public interface ISoftwareKeyboardService
    {
        /// <summary>
        /// Gives the current state, while the event reports later height changes.
        /// </summary>
        bool IsKeyboardVisible { get; }

        /// <summary>
        /// Event that is raised when the height of the software keyboard changes.
        /// </summary>
        event EventHandler<SoftwareKeyboardEventArgs> KeyboardHeightChanged;
    }
}
