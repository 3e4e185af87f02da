/*
 * Lets XAML hook an element's event to a view model command without code-behind. Each attached
 * command property is registered once in a static field; the first time a command is set on an
 * element, the property's change callback adds a handler for that element's event. When the event
 * fires, Run reads the command currently stored on the element and decides its parameter. Run also
 * checks CanExecute before executing. The Get and Set pairs are the accessors XAML needs for each
 * attached property, and they are plain reads and writes of the element's value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BraveTor.Commons
{
    /// <summary>
    /// Runs a view model's command when an element's event fires, e.g.
    /// local:EventToCommand.Loaded="{Binding PageLoadedCommand}". The command gets the element's
    /// EventToCommand.CommandParameter, or object[] { sender, e } when it is a RelayCommand&lt;T1, T2&gt;.
    /// Routed events bubble, so a handler on a parent also runs for its children.
    /// </summary>
    public static class EventToCommand
    {
        /// <summary>
        /// Read only by Run, and only for commands that are not the two-argument RelayCommand;
        /// unset, the command gets null.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(EventToCommand));

        /// <summary>
        /// Each of these fields is built by Register, so its event is hooked when a command is
        /// first set on an element.
        /// </summary>
        public static readonly DependencyProperty LoadedProperty = Register("Loaded", FrameworkElement.LoadedEvent);
        public static readonly DependencyProperty SelectionChangedProperty = Register("SelectionChanged", Selector.SelectionChangedEvent);
        public static readonly DependencyProperty CheckedProperty = Register("Checked", ToggleButton.CheckedEvent);
        public static readonly DependencyProperty UncheckedProperty = Register("Unchecked", ToggleButton.UncheckedEvent);
        public static readonly DependencyProperty TextChangedProperty = Register("TextChanged", TextBoxBase.TextChangedEvent);
        public static readonly DependencyProperty MouseDoubleClickProperty = Register("MouseDoubleClick", Control.MouseDoubleClickEvent);
        public static readonly DependencyProperty SelectedItemChangedProperty = Register("SelectedItemChanged", TreeView.SelectedItemChangedEvent);
        public static readonly DependencyProperty MouseRightButtonUpProperty = Register("MouseRightButtonUp", UIElement.MouseRightButtonUpEvent);
        public static readonly DependencyProperty PreviewKeyDownProperty = Register("PreviewKeyDown", UIElement.PreviewKeyDownEvent);
        public static readonly DependencyProperty PreviewMouseLeftButtonDownProperty = Register("PreviewMouseLeftButtonDown", UIElement.PreviewMouseLeftButtonDownEvent);

        /// <summary>IsVisibleChanged is a plain event, not a routed one.</summary>
        public static readonly DependencyProperty IsVisibleChangedProperty = DependencyProperty.RegisterAttached(
            "IsVisibleChanged", typeof(ICommand), typeof(EventToCommand), new PropertyMetadata(null, (d, e) =>
            {
                // Hooking only on the change from null keeps rebinding the command from adding a
                // second handler to the same element.
                if (e.OldValue == null && d is UIElement element)
                {
                    // The handler reads IsVisibleChangedProperty again on each change, so it
                    // always runs the element's current command.
                    element.IsVisibleChanged += (sender, args) => Run(IsVisibleChangedProperty, sender, args);
                }
            }));

        public static object GetCommandParameter(DependencyObject d) => d.GetValue(CommandParameterProperty);
        public static void SetCommandParameter(DependencyObject d, object value) => d.SetValue(CommandParameterProperty, value);
        public static ICommand GetLoaded(DependencyObject d) => (ICommand)d.GetValue(LoadedProperty);
        public static void SetLoaded(DependencyObject d, ICommand value) => d.SetValue(LoadedProperty, value);
        public static ICommand GetSelectionChanged(DependencyObject d) => (ICommand)d.GetValue(SelectionChangedProperty);
        public static void SetSelectionChanged(DependencyObject d, ICommand value) => d.SetValue(SelectionChangedProperty, value);
        public static ICommand GetChecked(DependencyObject d) => (ICommand)d.GetValue(CheckedProperty);
        public static void SetChecked(DependencyObject d, ICommand value) => d.SetValue(CheckedProperty, value);
        public static ICommand GetUnchecked(DependencyObject d) => (ICommand)d.GetValue(UncheckedProperty);
        public static void SetUnchecked(DependencyObject d, ICommand value) => d.SetValue(UncheckedProperty, value);
        public static ICommand GetTextChanged(DependencyObject d) => (ICommand)d.GetValue(TextChangedProperty);
        public static void SetTextChanged(DependencyObject d, ICommand value) => d.SetValue(TextChangedProperty, value);
        public static ICommand GetMouseDoubleClick(DependencyObject d) => (ICommand)d.GetValue(MouseDoubleClickProperty);
        public static void SetMouseDoubleClick(DependencyObject d, ICommand value) => d.SetValue(MouseDoubleClickProperty, value);
        public static ICommand GetSelectedItemChanged(DependencyObject d) => (ICommand)d.GetValue(SelectedItemChangedProperty);
        public static void SetSelectedItemChanged(DependencyObject d, ICommand value) => d.SetValue(SelectedItemChangedProperty, value);
        public static ICommand GetMouseRightButtonUp(DependencyObject d) => (ICommand)d.GetValue(MouseRightButtonUpProperty);
        public static void SetMouseRightButtonUp(DependencyObject d, ICommand value) => d.SetValue(MouseRightButtonUpProperty, value);
        public static ICommand GetPreviewKeyDown(DependencyObject d) => (ICommand)d.GetValue(PreviewKeyDownProperty);
        public static void SetPreviewKeyDown(DependencyObject d, ICommand value) => d.SetValue(PreviewKeyDownProperty, value);
        public static ICommand GetPreviewMouseLeftButtonDown(DependencyObject d) => (ICommand)d.GetValue(PreviewMouseLeftButtonDownProperty);
        public static void SetPreviewMouseLeftButtonDown(DependencyObject d, ICommand value) => d.SetValue(PreviewMouseLeftButtonDownProperty, value);
        public static ICommand GetIsVisibleChanged(DependencyObject d) => (ICommand)d.GetValue(IsVisibleChangedProperty);
        public static void SetIsVisibleChanged(DependencyObject d, ICommand value) => d.SetValue(IsVisibleChangedProperty, value);

        /// <summary>
        /// An attached command property whose first value hooks the routed event on its element; the
        /// handler reads the property when the event fires, so a later binding value is the one run.
        /// </summary>
        private static DependencyProperty Register(string name, RoutedEvent routedEvent)
        {
            // Declared before assignment because the change callback below captures it, and a
            // local cannot be used inside a lambda in its own initializer.
            DependencyProperty property = null;
            // The callback runs only when an element's value changes, after RegisterAttached has
            // returned, so property is set by then.
            property = DependencyProperty.RegisterAttached(name, typeof(ICommand), typeof(EventToCommand), new PropertyMetadata(null, (d, e) =>
            {
                // Non-UIElement targets are ignored because only UIElement offers AddHandler.
                if (e.OldValue == null && d is UIElement element)
                {
                    // A RoutedEventHandler is accepted for any routed event, so one handler type
                    // covers SelectionChanged, key and mouse events alike; the real event args
                    // still reach Run as args.
                    element.AddHandler(routedEvent, new RoutedEventHandler((sender, args) => Run(property, sender, args)));
                }
            }));
            return property;
        }

        /// <summary>
        /// Shared by every hooked event: sender is the element the handler was added on, and e is
        /// the event's own args.
        /// </summary>
        private static void Run(DependencyProperty property, object sender, object e)
        {
            // A cleared or never-set command leaves the event unhandled here.
            if (((DependencyObject)sender).GetValue(property) is not ICommand command)
            {
                return;
            }
            Type type = command.GetType();
            // Only a closed RelayCommand<T1, T2> gets object[] { sender, e }, which its Execute
            // unpacks into its two typed arguments. For example, RelayCommand<object,
            // MouseButtonEventArgs> on MouseRightButtonUp receives the element and the mouse args.
            // Every other command gets the element's CommandParameter.
            object parameter = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(RelayCommand<,>)
                ? new object[] { sender, e }
                : GetCommandParameter((DependencyObject)sender);
            // A RelayCommand whose canExecute returns false for this parameter is skipped without
            // error.
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
