/*
 * Logs Value, then returns as a double the ScaleHeight of Android if set, else Value, with Value
 * as the argument; one of them must be set for the cast.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver
{
    [ContentProperty("Value")]
    public class ScaleHeightDouble : IMarkupExtension
    {
        public double? Value { get; set; } = null as double?;
        public double? Android { get; set; } = null as double?;

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            App.Log(string.Format("Scaling(ScaleHeightDouble): {0}: {1}", GetType().ToString(), Value?.ToString()), "ProvideValue");

            return (double)((Android ?? Value)?.ScaleHeight(Value));
        }
    }
}
