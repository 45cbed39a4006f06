// Runs a command when an event of the view it is attached to fires; SelectSensorTypeView
// uses it for the list's ItemSelected.
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace MineTra.Behaviors
{
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior), null);

        /// <summary>
        /// Kept from attach to detach so OnBindingContextChanged can read the view's current
        /// BindingContext.
        /// </summary>
        private View m_View;
        private EventInfo m_Event;
        /// <summary>
        /// The same delegate instance must be given to RemoveEventHandler on detach, or the handler
        /// stays on the view.
        /// </summary>
        private Delegate m_Handler;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// A behavior does not inherit its view's BindingContext, so it takes it over here and follows it.
        /// </summary>
        protected override void OnAttachedTo(View view)
        {
            base.OnAttachedTo(view);

            m_View = view;
            BindingContext = view.BindingContext;
            view.BindingContextChanged += OnBindingContextChanged;

            // EventName must already be set and name a public event of the view's runtime type
            // when the behavior is attached.
            m_Event = view.GetType().GetRuntimeEvent(EventName);
            MethodInfo handler = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            // OnEvent takes (object, object), so one method can be bound to any event whose
            // handler has two reference-type parameters, such as
            // EventHandler<SelectedItemChangedEventArgs>.
            m_Handler = handler.CreateDelegate(m_Event.EventHandlerType, this);
            m_Event.AddEventHandler(view, m_Handler);
        }

        protected override void OnDetachingFrom(View view)
        {
            // The view's handlers are removed before m_View is cleared, so OnBindingContextChanged
            // cannot run against a null view.
            m_Event.RemoveEventHandler(view, m_Handler);
            view.BindingContextChanged -= OnBindingContextChanged;
            m_View = null;

            base.OnDetachingFrom(view);
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = m_View.BindingContext;
        }

        /// <summary>
        /// A selection being cleared (SelectedItem null) runs nothing.
        /// </summary>
        private void OnEvent(object sender, object eventArgs)
        {
            if (eventArgs is SelectedItemChangedEventArgs selection && selection.SelectedItem == null)
            {
                return;
            }

            // Command is read when the event fires, so a rebound command takes effect. It runs
            // with a null parameter, so the event's data never reaches it.
            ICommand command = Command;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }
}
