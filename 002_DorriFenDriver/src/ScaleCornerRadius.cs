/*
 * Passes a corner radius and an optional Android-specific radius to ScaleCS.ScaleCornerRadius from
 * XAML, falling back to Value when Android was never assigned.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver
{
    [ContentProperty("Value")]
    public class ScaleCornerRadius : IMarkupExtension
    {
        CornerRadius _Value;
        CornerRadius _Android;

        public CornerRadius Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                ValueIndicator = "";
            }
        }
        public CornerRadius Android
        {
            get { return _Android; }
            set
            {
                _Android = value;
                AndroidIndicator = "";
            }
        }

        string ValueIndicator { get; set; } = null;
        /// <summary>
        /// Stays null until the Android setter runs, which marks Android as explicitly given.
        /// </summary>
        string AndroidIndicator { get; set; } = null;

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // With only Value 8 set, Android becomes 8 and the call is ScaleCornerRadius(8, 8).
            Android = AndroidIndicator == null ? Value : Android;
            return ScaleCS.ScaleCornerRadius(Android, Value);
        }
    }
}
