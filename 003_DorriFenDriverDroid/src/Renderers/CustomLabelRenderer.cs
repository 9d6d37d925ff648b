using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using DorriFen.Driver;
using DorriFen.Driver.Droid.Renderers;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomLabel), typeof(CustomLabelRenderer))]
namespace DorriFen.Driver.Droid.Renderers
{
	public class CustomLabelRenderer : LabelRenderer
	{
		public CustomLabelRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			base.OnElementChanged(e);
			CustomLabel xLabel = (CustomLabel)Element;
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			CustomLabel clabel = (CustomLabel)Element;
			// Estimates how many lines fit, as the height in pixels divided by the text size in
			// pixels times the line height multiplier (1 when unset). For example, 100 at density 3
			// over 20 px at 1.5 gives 10.
			double lines = clabel.Height * Resources.DisplayMetrics.Density / (Control.TextSize * (clabel.LineHeight > 0 ? clabel.LineHeight : 1));

			System.Console.WriteLine("Element property change: {0} {1} {2}", e.PropertyName, (int)(lines * 3), lines);
			if (e.PropertyName == "Height")
			{
				System.Console.WriteLine("Element property change: {0} {1} {2}", e.PropertyName, (int)(lines * 3), lines);
				// The stored value is the estimate truncated, so 10.6 lines gives 10.
				clabel.Lines = (int)lines;
			}
		}
	}
}
