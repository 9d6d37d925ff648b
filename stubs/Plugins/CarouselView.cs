// Stand-in for CarouselView.FormsPlugin (written from this app's calls): shows the item at Position; a swipe moves it.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((CarouselViewControl)b).ShowCurrent());

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null,
            propertyChanged: (b, o, n) => ((CarouselViewControl)b).ShowCurrent());

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        // A finger's swipe: left moves to the next item, right to the previous one, within the items.
        public void Swipe(bool left)
        {
            var count = ItemsSource?.Cast<object>().Count() ?? 0;
            Position = System.Math.Max(0, System.Math.Min(count - 1, Position + (left ? 1 : -1)));
        }

        private void ShowCurrent()
        {
            var items = ItemsSource?.Cast<object>().ToList();
            Content = items != null && Position >= 0 && Position < items.Count ? items[Position] as View : null;
        }
    }
}
