/*
 * Attached properties that route a named event of a UIElement to an ICommand. Setting Command or
 * EventName runs AttachEvent, which finds the event by reflection and builds a delegate of that
 * event's own handler type pointing at the static OnEventRaised. It keeps that delegate in the
 * private EventHandler property so it can be removed later. When the event fires, OnEventRaised
 * reads the element's Command, CommandParameter and PassEventArgs and executes the command if it
 * can. For a FrameworkElement, Unloaded detaches the handler and arms a one-shot Loaded handler
 * that attaches it again.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace weldaVo.iwFilePicker.Common.Helpers
{
    public static class EventToCommandHelper
    {
        #region Command
        /// <summary>
        /// A command change re-runs AttachEvent, but nothing is attached until EventName is also
        /// set, whichever of the two is set first.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached(
                "Command",
                typeof(ICommand),
                typeof(EventToCommandHelper),
                new PropertyMetadata(null, OnCommandChanged));
        #endregion

        #region CommandParameter
        /// <summary>
        /// Passed to the command unless PassEventArgs is true; it is read on every raise, so
        /// changing it needs no reattach.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached(
                "CommandParameter",
                typeof(object),
                typeof(EventToCommandHelper),
                new PropertyMetadata(null));
        #endregion

        #region PassEventArgs
        public static readonly DependencyProperty PassEventArgsProperty =
            DependencyProperty.RegisterAttached(
                "PassEventArgs",
                typeof(bool),
                typeof(EventToCommandHelper),
                new PropertyMetadata(false));
        #endregion

        #region EventName
        /// <summary>
        /// Must name a public event of the element's runtime type as found by Type.GetEvent; an
        /// unknown name makes AttachEvent throw ArgumentException.
        /// </summary>
        public static readonly DependencyProperty EventNameProperty =
            DependencyProperty.RegisterAttached(
                "EventName",
                typeof(string),
                typeof(EventToCommandHelper),
                new PropertyMetadata(null, OnEventNameChanged));
        #endregion

        #region Internal: EventHandler
        /// <summary>
        /// Holds the one delegate actually added to the event for this element, so DetachEvent can
        /// remove that exact instance.
        /// </summary>
        private static readonly DependencyProperty EventHandlerProperty =
            DependencyProperty.RegisterAttached(
                "EventHandler",
                typeof(Delegate),
                typeof(EventToCommandHelper),
                new PropertyMetadata(null));
        #endregion

        #region Change Notification
        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AttachEvent(d);
        }

        private static void OnEventNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AttachEvent(d);
        }
        #endregion

        #region Attach / Detach
        private static void AttachEvent(DependencyObject d)
        {
            // Values set on objects that are not UIElements are ignored, because the accessors and
            // the event lookup need a UIElement.
            if (!(d is UIElement uiElement))
                return;

            string eventName = GetEventName(uiElement);
            if (string.IsNullOrEmpty(eventName))
                return;

            // Detach existing handler (if any)
            DetachEvent(uiElement);

            var eventInfo = uiElement.GetType().GetEvent(eventName);
            if (eventInfo == null)
                throw new ArgumentException(
                    $"Event '{eventName}' was not found on {uiElement.GetType().Name}");

            var invokerMethod = typeof(EventToCommandHelper)
                .GetMethod(nameof(OnEventRaised),
                           BindingFlags.NonPublic | BindingFlags.Static)
                ?? throw new InvalidOperationException(
                    $"The method '{nameof(OnEventRaised)}' was not found.");

            // Binding the static OnEventRaised works because its (object, EventArgs) signature
            // fits the event's handler type through parameter contravariance; an event whose
            // delegate has another shape makes this call throw.
            var handler = Delegate.CreateDelegate(
                eventInfo.EventHandlerType,
                invokerMethod);

            eventInfo.AddEventHandler(uiElement, handler);
            // Stored after subscribing so that the next attach or an Unloaded can find and remove
            // it.
            uiElement.SetValue(EventHandlerProperty, handler);

            // Cleanup on Unloaded (WPF memory leak prevention)
            if (uiElement is FrameworkElement fe)
            {
                // After Unloaded the event stays detached until the element is loaded again or
                // Command or EventName is set again.
                fe.Unloaded += OnElementUnloaded;
            }
        }

        private static void DetachEvent(UIElement uiElement)
        {
            string eventName = GetEventName(uiElement);
            if (string.IsNullOrEmpty(eventName))
                return;

            var eventInfo = uiElement.GetType().GetEvent(eventName);
            if (eventInfo == null)
                return;

            var existingHandler = (Delegate)uiElement.GetValue(EventHandlerProperty);
            if (existingHandler != null)
            {
                eventInfo.RemoveEventHandler(uiElement, existingHandler);
                uiElement.SetValue(EventHandlerProperty, null);
            }

            if (uiElement is FrameworkElement fe)
            {
                // Dropping Unloaded here keeps repeated attaches from stacking Unloaded
                // subscriptions, since AttachEvent detaches before it subscribes again.
                fe.Unloaded -= OnElementUnloaded;
            }
        }

        private static void OnElementUnloaded(object sender, RoutedEventArgs e)
        {
            if (sender is UIElement uiElement)
                DetachEvent(uiElement);

            if (sender is FrameworkElement fe)
            {
                // Removing before adding keeps at most one Loaded subscription, even if Unloaded
                // fires several times before the element loads again.
                fe.Loaded -= OnElementLoaded;
                fe.Loaded += OnElementLoaded;
            }
        }

        private static void OnElementLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe)
            {
                // The handler unsubscribes itself so it runs once per unload; AttachEvent then
                // subscribes Unloaded again for the next cycle.
                fe.Loaded -= OnElementLoaded;
                AttachEvent(fe);
            }
        }
        #endregion

        #region Event Invoke
        private static void OnEventRaised(object sender, EventArgs e)
        {
            if (!(sender is UIElement uiElement))
                return;

            var command = GetCommand(uiElement);
            var parameter = GetCommandParameter(uiElement);

            // With PassEventArgs true, the event args replace CommandParameter; for example, a
            // SelectionChanged event passes its SelectionChangedEventArgs and the bound parameter
            // is ignored.
            object commandParameter = GetPassEventArgs(uiElement) ? e : parameter;

            // A null command, or one whose CanExecute returns false, makes the event a no-op;
            // CanExecute receives the same argument that Execute would.
            if (command != null && command.CanExecute(commandParameter))
            {
                command.Execute(commandParameter);
            }
        }
        #endregion

        #region Property Accessors
        public static void SetCommand(UIElement element, ICommand value)
            => element.SetValue(CommandProperty, value);

        public static ICommand GetCommand(UIElement element)
            => (ICommand)element.GetValue(CommandProperty);

        public static void SetCommandParameter(UIElement element, object value)
            => element.SetValue(CommandParameterProperty, value);

        public static object GetCommandParameter(UIElement element)
            => element.GetValue(CommandParameterProperty);

        public static void SetEventName(UIElement element, string value)
            => element.SetValue(EventNameProperty, value);

        public static string GetEventName(UIElement element)
            => (string)element.GetValue(EventNameProperty);

        public static void SetPassEventArgs(UIElement element, bool value)
            => element.SetValue(PassEventArgsProperty, value);

        public static bool GetPassEventArgs(UIElement element)
            => (bool)element.GetValue(PassEventArgsProperty);
        #endregion
    }
}
