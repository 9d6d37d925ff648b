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
			// Estimates how many lines fit, as height divided by (text size plus line height). For
			// example, 300 / (20 + 10) gives 10.
			double lines = clabel.Height / (Control.TextSize + clabel.LineHeight);

			System.Console.WriteLine("Element property change: {0} {1} {2}", e.PropertyName, (int)(lines * 3), lines);
			if (e.PropertyName == "Height")
			{
				System.Console.WriteLine("Element property change: {0} {1} {2}", e.PropertyName, (int)(lines * 3), lines);
				// The stored value is three times the estimate and is truncated, so 10 lines gives
				// 30.
				clabel.Lines = (int)(lines * 3);
			}
		}
	}
}
