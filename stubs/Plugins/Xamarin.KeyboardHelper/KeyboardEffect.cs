// Stands in for Xamarin.KeyboardHelper: the attached properties that tell a platform effect whether an
// entry shows the soft keyboard and whether it takes focus; no platform effect resolves here.
using Xamarin.Forms;

namespace Xamarin.KeyboardHelper
{
    public static class KeyboardEffect
    {
        public static readonly BindableProperty EnableKeyboardProperty =
            BindableProperty.CreateAttached("EnableKeyboard", typeof(bool), typeof(KeyboardEffect), true);

        public static readonly BindableProperty RequestFocusProperty =
            BindableProperty.CreateAttached("RequestFocus", typeof(bool), typeof(KeyboardEffect), false);
    }

    public class KeyboardEnableEffect : RoutingEffect
    {
        public KeyboardEnableEffect()
            : base("KeyboardHelper.KeyboardEnableEffect")
        {
        }
    }
}
