/*
 * Logs Value, then returns a GridLength of ScaleWidth applied to Android if set, else Value, with
 * Value passed as the argument.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver
{
    [ContentProperty("Value")]
    public class ScaleGridWidth : IMarkupExtension
    {
        public double? Value { get; set; } = null as double?;
        public double? Android { get; set; } = null as double?;

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            App.Log(string.Format("Scaling(ScaleGridWidth): {0}: {1}", GetType().ToString(), Value?.ToString()), "ProvideValue");

            // Value or Android must be set; a null result cannot be cast to double.
            return new GridLength((double)((Android ?? Value)?.ScaleWidth(Value)));
        }
    }
}
