using Xamarin.Forms;

namespace DorriFen.Driver
{
    /// <summary>A label whose renderer reports in Lines how many lines fit its height.</summary>
    public class CustomLabel : Label
    {
        public static readonly BindableProperty LinesProperty = BindableProperty.Create(nameof(Lines), typeof(int), typeof(CustomLabel), 0);

        public int Lines
        {
            get { return (int)GetValue(LinesProperty); }
            set { SetValue(LinesProperty, value); }
        }
    }
}
