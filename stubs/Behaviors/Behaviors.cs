// Stand-in for the Behaviors.Forms library (written from this app's calls): runs actions when a named event fires.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Behaviors
{
    public interface IAction
    {
        bool Execute(object sender, object parameter);
    }

    [ContentProperty("Actions")]
    public class EventHandlerBehavior : Behavior<VisualElement>
    {
        private VisualElement _associatedObject;
        private EventInfo _eventInfo;
        private Delegate _handler;

        public EventHandlerBehavior()
        {
            Actions.CollectionChanged += (s, e) => ShareBindingContext();
        }

        public string EventName { get; set; }

        public ObservableCollection<IAction> Actions { get; } = new ObservableCollection<IAction>();

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _associatedObject = bindable;
            bindable.BindingContextChanged += OnElementBindingContextChanged;
            BindingContext = bindable.BindingContext;
            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"EventHandlerBehavior: {bindable.GetType().Name} has no event '{EventName}'");
            var method = typeof(EventHandlerBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            _handler = method.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            _eventInfo?.RemoveEventHandler(bindable, _handler);
            bindable.BindingContextChanged -= OnElementBindingContextChanged;
            _associatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ShareBindingContext();
        }

        private void OnElementBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _associatedObject?.BindingContext;
        }

        private void ShareBindingContext()
        {
            foreach (var action in Actions)
            {
                if (action is BindableObject bindable)
                    SetInheritedBindingContext(bindable, BindingContext);
            }
        }

        private void OnEvent(object sender, object eventArgs)
        {
            foreach (var action in Actions)
                action.Execute(sender, eventArgs);
        }
    }

    public class InvokeCommandAction : BindableObject, IAction
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction));
        public static readonly BindableProperty ConverterProperty = BindableProperty.Create(nameof(Converter), typeof(IValueConverter), typeof(InvokeCommandAction));
        public static readonly BindableProperty ConverterParameterProperty = BindableProperty.Create(nameof(ConverterParameter), typeof(object), typeof(InvokeCommandAction));

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public IValueConverter Converter { get => (IValueConverter)GetValue(ConverterProperty); set => SetValue(ConverterProperty, value); }
        public object ConverterParameter { get => GetValue(ConverterParameterProperty); set => SetValue(ConverterParameterProperty, value); }

        // The command gets CommandParameter if set, else the converted event args if a converter is set, else the event args.
        public bool Execute(object sender, object parameter)
        {
            if (Command == null)
                return false;
            var value = CommandParameter
                ?? (Converter != null ? Converter.Convert(parameter, typeof(object), ConverterParameter, CultureInfo.CurrentUICulture) : parameter);
            if (!Command.CanExecute(value))
                return false;
            Command.Execute(value);
            return true;
        }
    }
}
