/*
 * Binding converter that reports whether the bound value and the converter parameter have the same
 * string form, and that serves as its own markup extension.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace DorriFen.Driver
{
    public class IsEqualTo : IValueConverter, Xamarin.Forms.Xaml.IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value or parameter gives false instead of being compared.
            if (value == null)
            {
                return false;
            }

            if (parameter == null)
            {
                return false;
            }

            App.Log($"ISEQUALTO {value.ToString()} == {parameter.ToString()} => {value.ToString().Equals(parameter.ToString())}", "Convert");
            // String.Equals compares ordinally and case-sensitively, so an int 3 and the parameter
            // "3" give true, but "Yes" and "yes" give false.
            return value.ToString().Equals(parameter.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
