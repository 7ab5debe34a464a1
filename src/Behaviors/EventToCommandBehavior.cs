/*
 * Connects a control's event, chosen by name at run time, to an ICommand. Attaching registers a
 * handler for EventName through reflection, and detaching removes it. Changing EventName while
 * attached moves the handler from the old event to the new one. The one handler delegate is kept
 * in _eventHandler, so the same instance can be removed later.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace BarcodeScanner.Behaviors
{
    /// <summary>
    /// Runs Command when the control raises the event named by EventName. The parameter is
    /// CommandParameter, or the event's arguments when CommandParameter is null.
    /// </summary>
    public class EventToCommandBehavior : BehaviorBase<View>
    {
        /// <summary>
        /// A change runs OnEventNameChanged, which does nothing before attaching; OnAttachedTo then
        /// registers whatever name is set.
        /// </summary>
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null, propertyChanged: OnEventNameChanged);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior), null);

        /// <summary>
        /// Null while no event is registered; RemoveEventHandler needs this same delegate instance.
        /// </summary>
        Delegate _eventHandler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            // Must run first because it sets AssociatedObject, and RegisterEvent returns early
            // without it.
            base.OnAttachedTo(bindable);
            RegisterEvent(EventName);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // Runs before base, which clears AssociatedObject; in the other order removal would be
            // skipped and the handler left on the control.
            DeregisterEvent(EventName);
            base.OnDetachingFrom(bindable);
        }

        void RegisterEvent(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || AssociatedObject == null)
                return;

            EventInfo eventInfo = AssociatedObject.GetType().GetRuntimeEvent(name);
            // A name that the control's type doesn't declare or inherit, such as a typo, fails
            // here at attach time.
            if (eventInfo == null)
                throw new ArgumentException($"EventToCommandBehavior: Can't register the '{name}' event.");

            MethodInfo methodInfo = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            // OnEvent's two object parameters accept any reference-type sender and arguments, so
            // one method can be bound to whatever delegate type the event uses.
            _eventHandler = methodInfo.CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(AssociatedObject, _eventHandler);
        }

        void DeregisterEvent(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || _eventHandler == null || AssociatedObject == null)
                return;

            EventInfo eventInfo = AssociatedObject.GetType().GetRuntimeEvent(name);
            eventInfo.RemoveEventHandler(AssociatedObject, _eventHandler);
            _eventHandler = null;
        }

        void OnEvent(object sender, object eventArgs)
        {
            if (Command == null)
                return;

            object parameter = CommandParameter ?? eventArgs;
            // CanExecute is asked on every raise, so a disabled command ignores the event.
            if (Command.CanExecute(parameter))
                Command.Execute(parameter);
        }

        static void OnEventNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (EventToCommandBehavior)bindable;
            if (behavior.AssociatedObject == null)
                return;

            behavior.DeregisterEvent((string)oldValue);
            behavior.RegisterEvent((string)newValue);
        }
    }
}
