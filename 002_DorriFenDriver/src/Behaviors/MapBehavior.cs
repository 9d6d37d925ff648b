using System;
using System.Windows.Input;
using MapBox;
using Xamarin.Forms;

namespace DorriFen.Driver.Behaviors
{
    /// <summary>
    /// Base of the map binding behaviours: keeps the map it is attached to and shares the map's
    /// binding context, so the behaviour's own properties bind to the page's view model.
    /// </summary>
    public abstract class MapBehavior : Behavior<Map>
    {
        protected Map AssociatedObject { get; private set; }

        protected override void OnAttachedTo(Map map)
        {
            base.OnAttachedTo(map);
            AssociatedObject = map;
            BindingContext = map.BindingContext;
            map.BindingContextChanged += OnMapBindingContextChanged;
            Attach(map);
        }

        protected override void OnDetachingFrom(Map map)
        {
            Detach(map);
            map.BindingContextChanged -= OnMapBindingContextChanged;
            BindingContext = null;
            AssociatedObject = null;
            base.OnDetachingFrom(map);
        }

        protected virtual void Attach(Map map)
        {
        }

        protected virtual void Detach(Map map)
        {
        }

        void OnMapBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = AssociatedObject.BindingContext;
        }
    }

    /// <summary>
    /// Base of the behaviours that pass one map event, with its event args, to a bound command.
    /// </summary>
    public abstract class MapEventToCommandBehavior : MapBehavior
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MapEventToCommandBehavior));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected void Forward(object sender, EventArgs e)
        {
            if (Command != null && Command.CanExecute(e))
            {
                Command.Execute(e);
            }
        }
    }
}
