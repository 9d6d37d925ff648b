using System.ComponentModel;
using System.Runtime.CompilerServices;
using MapBox.Enumerations;

namespace MapBox.Models
{
    /// <summary>
    /// A marker on the map. Its properties may change after it is added, so it raises
    /// PropertyChanged for the map to follow.
    /// </summary>
    public class Pin : INotifyPropertyChanged
    {
        Position _position;
        PinType _pinType;
        BitmapDescriptor _icon;
        object _tag;
        bool _isCenterAndFlat;
        double _rotation;
        Xamarin.Forms.Point _anchor;
        bool _isVisible = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public Position Position { get => _position; set => Set(ref _position, value); }
        public PinType PinType { get => _pinType; set => Set(ref _pinType, value); }
        public BitmapDescriptor Icon { get => _icon; set => Set(ref _icon, value); }
        public object Tag { get => _tag; set => Set(ref _tag, value); }
        /// <summary>Drawn centred on its position and flat on the map, so Rotation turns it with the map.</summary>
        public bool IsCenterAndFlat { get => _isCenterAndFlat; set => Set(ref _isCenterAndFlat, value); }
        /// <summary>Bearing in degrees clockwise from north.</summary>
        public double Rotation { get => _rotation; set => Set(ref _rotation, value); }
        public Xamarin.Forms.Point Anchor { get => _anchor; set => Set(ref _anchor, value); }
        public bool IsVisible { get => _isVisible; set => Set(ref _isVisible, value); }

        void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
