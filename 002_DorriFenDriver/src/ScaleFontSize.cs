/*
 * Calls ScaleFont on Android if set, else on Value, passing Value as the argument; with neither
 * set it returns null.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver
{
    [ContentProperty("Value")]
    public class ScaleFontSize : IMarkupExtension
    {
        public double? Value { get; set; } = null;
        public double? Android { get; set; } = null;

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return (Android ?? Value)?.ScaleFont(Value);
        }
    }
}
