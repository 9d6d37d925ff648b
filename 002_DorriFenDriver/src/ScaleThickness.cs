using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver
{
    /// <summary>
    /// Scaled Thickness from "l,t,r,b" (or "h,v" / "u"), optionally an "iOS|Android" pair.
    /// Accepts a null service provider, as code calls ProvideValue(null).
    /// </summary>
    [ContentProperty(nameof(Value))]
    [AcceptEmptyServiceProvider]
    public class ScaleThickness : IMarkupExtension<Thickness>
    {
        public string Value { get; set; }

        public Thickness ProvideValue(IServiceProvider serviceProvider)
        {
            return ScaleCS.ParseThickness(Value);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
