using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver
{
    /// <summary>Scaled height as a double, e.g. {local:ScaleHeight Value=23}.</summary>
    [ContentProperty(nameof(Value))]
    [AcceptEmptyServiceProvider]
    public class ScaleHeight : IMarkupExtension<double>
    {
        public double Value { get; set; }

        public double ProvideValue(IServiceProvider serviceProvider)
        {
            return ScaleCS.ScaleHeight(Value);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
