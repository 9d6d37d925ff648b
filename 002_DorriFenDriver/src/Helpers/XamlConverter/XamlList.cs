using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace DorriFen.Driver.Helpers.XamlConverter
{
    /// <summary>A list of colours that XAML can write as "#FFFFFF,#753a88,...".</summary>
    [TypeConverter(typeof(XamlListConverter))]
    public class XamlList : List<Color>
    {
        public XamlList()
        {
        }

        public XamlList(IEnumerable<Color> colors) : base(colors)
        {
        }
    }

    /// <summary>Parses comma-separated colours (any form ColorTypeConverter takes) into a XamlList.</summary>
    public class XamlListConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var colors = new ColorTypeConverter();
            return new XamlList((value ?? "").Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(c => (Color)colors.ConvertFromInvariantString(c.Trim())));
        }
    }
}
