// Stands in for a colour conversion the app expects next to Acr.UserDialogs: Xamarin.Forms.Color to
// System.Drawing.Color (as ToastConfig.BackgroundColor takes).
using System;

namespace Acr.UserDialogs
{
    public static class ColorExtensions
    {
        public static System.Drawing.Color ToSystemColor(this Xamarin.Forms.Color color)
        {
            return System.Drawing.Color.FromArgb(ToByte(color.A), ToByte(color.R), ToByte(color.G), ToByte(color.B));
        }

        private static int ToByte(double component)
        {
            return (int)Math.Round(component * 255);
        }
    }
}
