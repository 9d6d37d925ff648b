using DorriFen.Driver.Droid.DependencyServices;
using MapBox.Abstractions;

[assembly: Xamarin.Forms.Dependency(typeof(DisplayMetricsServices))]
namespace DorriFen.Driver.Droid.DependencyServices
{
	/// <summary>
	/// The screen for MapBox's DisplayMetricsHelper: the scale is the display's density, the width
	/// and height are the density-independent sizes MainActivity gives App.OrigScreenWidth/Height.
	/// </summary>
	[Android.Runtime.Preserve(AllMembers = true)]
	public class DisplayMetricsServices : IDisplayMetrics
	{
		public double GetNativeScale() => Android.App.Application.Context.Resources.DisplayMetrics.Density;

		public double GetWidth() => App.OrigScreenWidth;

		public double GetHeight() => App.OrigScreenHeight;
	}
}
