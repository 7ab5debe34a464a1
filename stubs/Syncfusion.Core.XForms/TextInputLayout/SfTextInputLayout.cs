// Stands in for Syncfusion.XForms.TextInputLayout.SfTextInputLayout: a view that shows a hint above the
// input view it holds.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ContainerType
    {
        Filled
    }

    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty HintProperty =
            BindableProperty.Create(nameof(Hint), typeof(string), typeof(SfTextInputLayout), null);

        public static readonly BindableProperty InputViewProperty =
            BindableProperty.Create(nameof(InputView), typeof(View), typeof(SfTextInputLayout), null, propertyChanged: OnInputViewChanged);

        private readonly StackLayout stack;

        public SfTextInputLayout()
        {
            var hintLabel = new Label();
            hintLabel.SetBinding(Label.TextProperty, new Binding(nameof(Hint), source: this));
            stack = new StackLayout { Spacing = 0 };
            stack.Children.Add(hintLabel);
            Content = stack;
        }

        /// <summary>
        /// Only stored, so nothing on screen changes, unlike Syncfusion's control, which draws a
        /// filled, outlined or plain container from it.
        /// </summary>
        public ContainerType ContainerType { get; set; }

        public string Hint
        {
            get => (string)GetValue(HintProperty);
            set => SetValue(HintProperty, value);
        }

        public View InputView
        {
            get => (View)GetValue(InputViewProperty);
            set => SetValue(InputViewProperty, value);
        }

        private static void OnInputViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var layout = (SfTextInputLayout)bindable;
            if (oldValue is View oldView)
            {
                layout.stack.Children.Remove(oldView);
            }
            if (newValue is View newView)
            {
                layout.stack.Children.Add(newView);
            }
        }
    }
}
