using System;
using System.Windows.Input;
using MapBox;
using Xamarin.Forms;

namespace DorriFen.Driver.Behaviors
{
    /// <summary>
    /// Base of the map binding behaviours: a BehaviorBase on the map (so the behaviour's own
    /// properties bind to the page's view model) with Attach/Detach hooks for the map.
    /// </summary>
    public abstract class MapBehavior : BehaviorBase<Map>
    {
        protected override void OnAttachedTo(Map map)
        {
            base.OnAttachedTo(map);
            Attach(map);
        }

        protected override void OnDetachingFrom(Map map)
        {
            Detach(map);
            base.OnDetachingFrom(map);
            BindingContext = null;
        }

        protected virtual void Attach(Map map)
        {
        }

        protected virtual void Detach(Map map)
        {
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
