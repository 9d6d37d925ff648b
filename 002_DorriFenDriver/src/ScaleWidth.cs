using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver
{
    /// <summary>Scaled width as a double, e.g. {local:ScaleWidth Value=23}.</summary>
    [ContentProperty(nameof(Value))]
    [AcceptEmptyServiceProvider]
    public class ScaleWidth : IMarkupExtension<double>
    {
        public double Value { get; set; }

        public double ProvideValue(IServiceProvider serviceProvider)
        {
            return ScaleCS.ScaleWidth(Value);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
