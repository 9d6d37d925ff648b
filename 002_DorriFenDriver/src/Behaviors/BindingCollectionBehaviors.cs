using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using MapBox;
using MapBox.Models;
using Xamarin.Forms;

namespace DorriFen.Driver.Behaviors
{
    /// <summary>
    /// Keeps the map's pins equal to a view model's pin collection, following its changes.
    /// </summary>
    public class BindingPinsBehavior : MapBehavior
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(ObservableCollection<Pin>), typeof(BindingPinsBehavior),
            propertyChanged: (b, o, n) => ((BindingPinsBehavior)b).OnValueChanged((ObservableCollection<Pin>)o, (ObservableCollection<Pin>)n));

        public ObservableCollection<Pin> Value
        {
            get { return (ObservableCollection<Pin>)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override void Attach(Map map) => Sync();
        protected override void Detach(Map map) => map.Pins.Clear();

        void OnValueChanged(ObservableCollection<Pin> oldValue, ObservableCollection<Pin> newValue)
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

        void Sync() => MapCollections.CopyTo(Value, AssociatedObject?.Pins);
    }

    /// <summary>
    /// Keeps the map's polylines equal to a view model's polyline collection.
    /// </summary>
    public class BindingPolylinesBehavior : MapBehavior
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(ObservableCollection<Polyline>), typeof(BindingPolylinesBehavior),
            propertyChanged: (b, o, n) => ((BindingPolylinesBehavior)b).OnValueChanged((ObservableCollection<Polyline>)o, (ObservableCollection<Polyline>)n));

        public ObservableCollection<Polyline> Value
        {
            get { return (ObservableCollection<Polyline>)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override void Attach(Map map) => Sync();
        protected override void Detach(Map map) => map.Polylines.Clear();

        void OnValueChanged(ObservableCollection<Polyline> oldValue, ObservableCollection<Polyline> newValue)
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

        void Sync() => MapCollections.CopyTo(Value, AssociatedObject?.Polylines);
    }

    static class MapCollections
    {
        /// <summary>Makes target hold the items of source (none when source is null).</summary>
        public static void CopyTo<T>(IList<T> source, IList<T> target)
        {
            if (target == null)
            {
                return;
            }
            target.Clear();
            if (source == null)
            {
                return;
            }
            foreach (T item in new List<T>(source))
            {
                target.Add(item);
            }
        }
    }
}
