/*
 * Inverts a boolean for XAML bindings, and can be used directly as a markup extension because
 * ProvideValue returns the instance itself.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace DorriFen.Driver
{
    public class BooleanConverter : IValueConverter, Xamarin.Forms.Xaml.IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value counts as false, so it becomes true; a value that is not a bool makes
            // the cast throw.
            if (value == null)
            {
                return true;
            }

            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true;
        }

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
