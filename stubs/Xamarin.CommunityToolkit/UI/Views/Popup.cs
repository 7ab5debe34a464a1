// Stands in for Xamarin.CommunityToolkit.UI.Views.Popup.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    // Test hook: Popup.ShownPopups holds the popups now shown (most recent last); a test plays the
    // user by filling the entries and pressing the buttons of a shown popup's Content.
    [ContentProperty("Content")]
    public class Popup : VisualElement
    {
        static readonly List<Popup> shown = new List<Popup>();

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(Popup), null, propertyChanged: OnContentChanged);

        public static readonly BindableProperty SizeProperty =
            BindableProperty.Create(nameof(Size), typeof(Size), typeof(Popup), default(Size));

        public static readonly BindableProperty IsLightDismissEnabledProperty =
            BindableProperty.Create(nameof(IsLightDismissEnabled), typeof(bool), typeof(Popup), true);

        TaskCompletionSource<object> completion;

        public static IReadOnlyList<Popup> ShownPopups => shown;

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public Size Size
        {
            get => (Size)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        public bool IsLightDismissEnabled
        {
            get => (bool)GetValue(IsLightDismissEnabledProperty);
            set => SetValue(IsLightDismissEnabledProperty, value);
        }

        /// <summary>
        /// Only leaves ShownPopups and ends the task from Show; the toolkit's Dismiss also raises a
        /// Dismissed event, which this stub lacks.
        /// </summary>
        public void Dismiss(object result)
        {
            shown.Remove(this);
            var pending = completion;
            completion = null;
            pending?.TrySetResult(result);
        }

        internal Task<object> Show()
        {
            completion = new TaskCompletionSource<object>();
            shown.Add(this);
            return completion.Task;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Content != null)
            {
                SetInheritedBindingContext(Content, BindingContext);
            }
        }

        static void OnContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (oldValue is View oldView)
            {
                oldView.Parent = null;
            }
            if (newValue is View newView)
            {
                newView.Parent = (Popup)bindable;
            }
        }
    }
}
