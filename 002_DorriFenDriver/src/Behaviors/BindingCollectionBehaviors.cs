using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using MapBox;
using MapBox.Models;
using Xamarin.Forms;

namespace DorriFen.Driver.Behaviors
{
    /// <summary>
    /// Keeps one of the map's collections equal to a view model's collection, following its changes.
    /// </summary>
    public abstract class BindingCollectionBehavior<T> : MapBehavior
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(ObservableCollection<T>), typeof(BindingCollectionBehavior<T>),
            propertyChanged: (b, o, n) => ((BindingCollectionBehavior<T>)b).OnValueChanged((ObservableCollection<T>)o, (ObservableCollection<T>)n));

        public ObservableCollection<T> Value
        {
            get { return (ObservableCollection<T>)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected abstract IList<T> Target(Map map);

        protected override void Attach(Map map) => Sync();
        protected override void Detach(Map map) => Target(map).Clear();

        void OnValueChanged(ObservableCollection<T> oldValue, ObservableCollection<T> newValue)
        {
            if (oldValue != null)
            {
                oldValue.CollectionChanged -= OnCollectionChanged;
            }
            if (newValue != null)
            {
                newValue.CollectionChanged += OnCollectionChanged;
            }
            Sync();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Sync();

        /// <summary>Makes the map's collection hold the items of Value (none when Value is null).</summary>
        void Sync()
        {
            if (AssociatedObject == null)
            {
                return;
            }
            var target = Target(AssociatedObject);
            target.Clear();
            foreach (T item in new List<T>(Value ?? new ObservableCollection<T>()))
            {
                target.Add(item);
            }
        }
    }

    /// <summary>Keeps the map's pins equal to a view model's pin collection.</summary>
    public class BindingPinsBehavior : BindingCollectionBehavior<Pin>
    {
        protected override IList<Pin> Target(Map map) => map.Pins;
    }

    /// <summary>Keeps the map's polylines equal to a view model's polyline collection.</summary>
    public class BindingPolylinesBehavior : BindingCollectionBehavior<Polyline>
    {
        protected override IList<Polyline> Target(Map map) => map.Polylines;
    }
}
