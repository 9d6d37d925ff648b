/*
 * Returns as an int the ScaleHeight of Android if set, else Value, with Value as the argument; the
 * checked cast throws when the result falls outside int range.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver
{
    [ContentProperty("Value")]
    public class ScaleHeightInt : IMarkupExtension
    {
        public int? Value { get; set; } = null as int?;
        public int? Android { get; set; } = null as int?;

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return checked((int)((Android ?? Value)?.ScaleHeight(Value)));
        }
    }
}
