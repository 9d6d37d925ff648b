/*
 * Returns as a float the ScaleWidth of Android if set, else Value, with Value as the argument; one
 * of them must be set, since a null result cannot be cast.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver
{
    [ContentProperty("Value")]
    public class ScaleWidthFloat : IMarkupExtension
    {
        public float? Value { get; set; } = null as float?;
        public float? Android { get; set; } = null as float?;

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return (float)((Android ?? Value)?.ScaleWidth(Value));
        }
    }
}
