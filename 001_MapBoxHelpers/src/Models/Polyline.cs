using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MapBox.Models
{
    /// <summary>
    /// A line through a list of positions.
    /// </summary>
    public class Polyline
    {
        public ObservableCollection<Position> Positions { get; } = new ObservableCollection<Position>();
        public Color StrokeColor { get; set; } = Color.Black;
        public float StrokeWidth { get; set; } = 1f;
    }
}
