// Stands in for Xamarin.CommunityToolkit.Behaviors.MaskedBehavior.
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    // Re-formats the text as it is typed: under mask "XXXX-XX-XX", typing 20240105 shows 2024-01-05.
    public class MaskedBehavior : Behavior<InputView>
    {
        public static readonly BindableProperty MaskProperty =
            BindableProperty.Create(nameof(Mask), typeof(string), typeof(MaskedBehavior), null);

        public static readonly BindableProperty UnMaskedCharacterProperty =
            BindableProperty.Create(nameof(UnMaskedCharacter), typeof(char), typeof(MaskedBehavior), 'X');

        public string Mask
        {
            get => (string)GetValue(MaskProperty);
            set => SetValue(MaskProperty, value);
        }

        public char UnMaskedCharacter
        {
            get => (char)GetValue(UnMaskedCharacterProperty);
            set => SetValue(UnMaskedCharacterProperty, value);
        }

        protected override void OnAttachedTo(InputView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(InputView bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var view = (InputView)sender;
            var masked = ApplyMask(e.NewTextValue);
            if (masked != e.NewTextValue)
            {
                view.Text = masked;
            }
        }

        // The mask's own characters are taken out of the text, then the rest fills the placeholders,
        // with the mask's characters put back between them; what does not fit is dropped.
        string ApplyMask(string text)
        {
            var mask = Mask;
            if (string.IsNullOrEmpty(mask) || string.IsNullOrEmpty(text))
            {
                return text;
            }
            var placeholder = UnMaskedCharacter;
            var typed = text.Where(c => c == placeholder || mask.IndexOf(c) < 0).ToList();
            var result = new StringBuilder();
            var next = 0;
            foreach (var m in mask)
            {
                if (next >= typed.Count)
                {
                    break;
                }
                if (m == placeholder)
                {
                    result.Append(typed[next]);
                    next++;
                }
                else
                {
                    result.Append(m);
                }
            }
            return result.ToString();
        }
    }
}
