/*
 * Draws a GradientView as a LinearLayout whose background is a GradientDrawable built from the
 * element's colors, shape type, flow direction and corner radius. The layout is created once, when
 * there is no native control yet, and then reused. CreateLayout sets the minimum size scaled by
 * App.AppScale, rebuilds the drawable and installs the layout as the native control. It runs on
 * each element change with a new element and again whenever one of the five listed bindable
 * properties changes.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using DorriFen.Driver;
using DorriFen.Driver.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly:ExportRenderer(typeof(GradientView), typeof(GradientViewRenderer))]
namespace DorriFen.Driver.Droid
{
public class GradientViewRenderer : ViewRenderer<GradientView, Android.Views.View>
{
/// <summary>
/// Created once and reused; each rebuild only replaces its background and minimum size.
/// </summary>
LinearLayout layout;
GradientView gradientView;

public GradientViewRenderer(Context context):base(context)
{
}


protected override void OnElementChanged(ElementChangedEventArgs<GradientView> e)
{
base.OnElementChanged(e);

// On the first element change both blocks run, so the layout is built twice.
if (Control == null)
{
layout = new LinearLayout(Android.App.Application.Context);
layout.SetBackgroundColor(Android.Graphics.Color.White);
gradientView = e.NewElement;
CreateLayout();
}

if (e.NewElement != null)
{
gradientView = e.NewElement;
CreateLayout();
}
}


protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
{
base.OnElementPropertyChanged(sender, e);

if (e.PropertyName == GradientView.GradientColorsProperty.PropertyName ||
 e.PropertyName == GradientView.CornerRadiusProperty.PropertyName ||
 e.PropertyName == GradientView.ViewHeightProperty.PropertyName ||
 e.PropertyName == GradientView.ViewWidthProperty.PropertyName ||
 e.PropertyName == GradientView.GradientFlowProperty.PropertyName)
{
gradientView = this.Element;
CreateLayout();

}
}

private void CreateLayout()
{
// Example: ViewWidth 100 with AppScale 2 gives a minimum width of 200 px.
layout.SetMinimumWidth((int)(gradientView.ViewWidth * App.AppScale));
layout.SetMinimumHeight((int)(gradientView.ViewHeight * App.AppScale));

CreateGradient();

SetNativeControl(layout);
}


public  void CreateGradient()
{
// Each Xamarin color becomes an ARGB int in the same order, as GradientDrawable expects.
var androidColors = new int[gradientView.GradientColors.Count()];

for (int i = 0; i < gradientView.GradientColors.Count(); i++)
{
var color = gradientView.GradientColors[i];

androidColors[i] = (int)color.ToAndroid();

}

GradientDrawable gradient = null;

SetGradiantPosition(gradient, androidColors);

// Linear picks the orientation from GradientFlow, LeftRight when unmatched; Circle draws a radial
// gradient; any other type leaves gradient null.
switch (gradientView.GradientType)
{
case GradientShapeType.Linear:


switch (gradientView.GradientFlow)
{
case GradientDirection.TopBottom:
gradient = new GradientDrawable(GradientDrawable.Orientation.TopBottom, androidColors);
break;

case GradientDirection.BottomTop:
gradient = new GradientDrawable(GradientDrawable.Orientation.BottomTop, androidColors);
break;

case GradientDirection.LeftRight:
gradient = new GradientDrawable(GradientDrawable.Orientation.LeftRight, androidColors);

break;
case GradientDirection.RightLeft:
gradient = new GradientDrawable(GradientDrawable.Orientation.RightLeft, androidColors);
break;

case GradientDirection.TopLeftBottomRight:
gradient = new GradientDrawable(GradientDrawable.Orientation.TlBr, androidColors);
break;

case GradientDirection.TopRightBottomLeft:
gradient = new GradientDrawable(GradientDrawable.Orientation.TrBl, androidColors);
break;

case GradientDirection.BottomLeftTopRight:
gradient = new GradientDrawable(GradientDrawable.Orientation.BlTr, androidColors);
break;

case GradientDirection.BottomRightTopLeft:
gradient = new GradientDrawable(GradientDrawable.Orientation.BrTl, androidColors);
break;

default:
gradient = new GradientDrawable(GradientDrawable.Orientation.LeftRight, androidColors);
break;
}

if (gradientView.GradientType == GradientShapeType.Linear)
{
gradient.SetGradientType(Android.Graphics.Drawables.GradientType.LinearGradient);
}
break;

case GradientShapeType.Circle:
// Circle always uses the same colors radially, whatever GradientFlow says.
gradient = new GradientDrawable(GradientDrawable.Orientation.LeftRight, androidColors);
gradient.SetGradientType(Android.Graphics.Drawables.GradientType.RadialGradient);

break;


default:
break;
}

if (gradientView.CornerRadius > 0)
{
// Example: CornerRadius 10 with AppScale 2 gives 20 px on every corner.
float cornerRadius = (float)(gradientView.CornerRadius  * App.AppScale);

// SetCornerRadii takes eight values, an x and y radius for each of the four corners, so one radius
// fills all of them.
float[] radiusArray = new float[] { cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius };

gradient.SetCornerRadii(radiusArray);
}

// Replaces the previous background on every rebuild.
layout.SetBackground(gradient);

}

void SetGradiantPosition(GradientDrawable gradient, int[] androidColors)
{

}
}
}
