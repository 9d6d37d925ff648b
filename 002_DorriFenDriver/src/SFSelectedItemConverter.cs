/*
 * Converts any bound value, null included, to an empty string; converting back throws, so it suits
 * one-way bindings only.
 */
using System;

using Xamarin.Forms;
using System.Globalization;

namespace DorriFen.Driver
{
    // SFListview selected item leave blank
    public class SFSelectedItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
