// Stand-in for Syncfusion SfListView (written from this app's calls): one row per item built from ItemTemplate, tap, selection and appearing events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode
    {
        None,
        Height,
        DynamicHeight
    }

    public abstract class LayoutBase
    {
    }

    public class GridLayout : LayoutBase
    {
        public int SpanCount { get; set; } = 1;
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public object ItemData { get; set; }
    }

    public class ItemAppearingEventArgs : EventArgs
    {
        public object ItemData { get; set; }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public IList<object> AddedItems { get; set; } = new List<object>();
        public IList<object> RemovedItems { get; set; } = new List<object>();
    }

    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged(o as IEnumerable, n as IEnumerable));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: Rebuild);
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: Rebuild);
        public static readonly BindableProperty HeaderSizeProperty = BindableProperty.Create(nameof(HeaderSize), typeof(double), typeof(SfListView), 40d, propertyChanged: Rebuild);
        public static readonly BindableProperty ItemSizeProperty = BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfListView), 40d, propertyChanged: Rebuild);
        public static readonly BindableProperty AutoFitModeProperty = BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None, propertyChanged: Rebuild);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay);
        /// <summary>
        /// SelectionBackgroundColor, IsScrollBarVisible and IsStickyHeader are only stored in this
        /// stub, and nothing reads them. Syncfusion applies them, whereas here the header always
        /// scrolls away with the rows.
        /// </summary>
        public static readonly BindableProperty SelectionBackgroundColorProperty = BindableProperty.Create(nameof(SelectionBackgroundColor), typeof(Color), typeof(SfListView), Color.Default);
        public static readonly BindableProperty IsScrollBarVisibleProperty = BindableProperty.Create(nameof(IsScrollBarVisible), typeof(bool), typeof(SfListView), true);
        public static readonly BindableProperty IsStickyHeaderProperty = BindableProperty.Create(nameof(IsStickyHeader), typeof(bool), typeof(SfListView), false);

        private readonly StackLayout _rows = new StackLayout { Spacing = 0 };
        private readonly HashSet<object> _appeared = new HashSet<object>();

        public SfListView()
        {
            // Every item gets its own row, built up front inside one ScrollView. Syncfusion's
            // SfListView virtualizes instead, creating and reusing rows only for what is on
            // screen.
            Content = new ScrollView { Content = _rows };
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        public event EventHandler<ItemAppearingEventArgs> ItemAppearing;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public double HeaderSize { get => (double)GetValue(HeaderSizeProperty); set => SetValue(HeaderSizeProperty, value); }
        public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }
        public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public Color SelectionBackgroundColor { get => (Color)GetValue(SelectionBackgroundColorProperty); set => SetValue(SelectionBackgroundColorProperty, value); }
        public bool IsScrollBarVisible { get => (bool)GetValue(IsScrollBarVisibleProperty); set => SetValue(IsScrollBarVisibleProperty, value); }
        public bool IsStickyHeader { get => (bool)GetValue(IsStickyHeaderProperty); set => SetValue(IsStickyHeaderProperty, value); }
        /// <summary>
        /// Kept but never read here, so a GridLayout's SpanCount does not arrange items in columns
        /// as it does in Syncfusion.
        /// </summary>
        public LayoutBase LayoutManager { get; set; }

        // Taps the row of the item: raises ItemTapped, then selects the item.
        public void TapItem(object item)
        {
            ItemTapped?.Invoke(this, new ItemTappedEventArgs { ItemData = item });
            var old = SelectedItem;
            if (Equals(old, item))
                return;
            SelectedItem = item;
            var args = new ItemSelectionChangedEventArgs();
            args.AddedItems.Add(item);
            if (old != null)
                args.RemovedItems.Add(old);
            SelectionChanged?.Invoke(this, args);
        }

        private static void Rebuild(BindableObject bindable, object oldValue, object newValue)
        {
            ((SfListView)bindable).Rebuild();
        }

        private void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnCollectionChanged;
            if (newSource is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnCollectionChanged;
            _appeared.Clear();
            Rebuild();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        private void Rebuild()
        {
            // Any change to the source, its collection or a layout property throws away and
            // rebuilds every row. Syncfusion updates only the items that changed.
            _rows.Children.Clear();
            if (HeaderTemplate != null)
            {
                var header = CreateView(HeaderTemplate);
                header.HeightRequest = HeaderSize;
                _rows.Children.Add(header);
            }
            if (ItemsSource == null)
                return;
            // ItemAppearing is raised once per item as its row is built, whether or not the row is
            // ever scrolled into view. Syncfusion raises it as rows come on screen.
            foreach (var item in ItemsSource)
            {
                var row = ItemTemplate != null ? CreateView(ItemTemplate) : new Label { Text = item?.ToString() };
                row.BindingContext = item;
                if (AutoFitMode == AutoFitMode.None)
                    row.HeightRequest = ItemSize;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => TapItem(item);
                row.GestureRecognizers.Add(tap);
                _rows.Children.Add(row);
                // A row first shown appears once the change that added it is done, as after a layout pass.
                if (item != null && _appeared.Add(item))
                    Device.BeginInvokeOnMainThread(() => ItemAppearing?.Invoke(this, new ItemAppearingEventArgs { ItemData = item }));
            }
        }

        private static View CreateView(DataTemplate template)
        {
            var content = template.CreateContent();
            return content is ViewCell cell ? cell.View : (View)content;
        }
    }
}
