/*
 * Returns as a double the ScaleWidth of Android if set, else Value, with Value as the argument;
 * with Android 12 and Value 10, ScaleWidth is called on 12 with 10.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver
{
    [ContentProperty("Value")]
    public class ScaleWidthDouble : IMarkupExtension
    {
        public double? Value { get; set; } = null as double?;
        public double? Android { get; set; } = null as double?;

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return (double)((Android ?? Value)?.ScaleWidth(Value));
        }
    }
}
