/*
 * Turns a Syncfusion ListView ItemTappedEventArgs into its tapped item as a Place, giving null
 * when that item is not a Place; any other input fails on member access, and converting back
 * throws.
 */
using System;

using Xamarin.Forms;
using System.Globalization;
using DorriFen.Driver.Models;

namespace DorriFen.Driver
{
    public class SelectedPlaceItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as Syncfusion.ListView.XForms.ItemTappedEventArgs).ItemData as Place;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
