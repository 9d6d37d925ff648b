/*
 * Replaces the renderer of every MasterDetailPage, narrowing the drawer child to a fixed share of
 * the screen width and closing the drawer on touch moves while it is closed.
 */
using System;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using Android.Support.V4.View;
using DorriFen.Driver.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(MasterDetailPage), typeof(CustomMasterDetailPageRenderer))]
namespace DorriFen.Driver.Droid
{
public class CustomMasterDetailPageRenderer : MasterDetailPageRenderer
{
/// <summary>
/// The first child added passes through unchanged; every later child gets the narrowed width.
/// </summary>
bool firstDone;

public CustomMasterDetailPageRenderer(Context context):base(context)
{
}


public override void AddView(Android.Views.View child)
{
if (firstDone)
{
// The cast assumes the child already carries DrawerLayout.LayoutParams.
var layoutParams = (DrawerLayout.LayoutParams)child.LayoutParameters;
// Example: a 1080 px wide screen gives 627.75, truncated to 627 px.
layoutParams.Width = (int)(Resources.DisplayMetrics.WidthPixels * 0.58125);
base.AddView(child, layoutParams);
}
else
{
firstDone = true;
base.AddView(child);
}
}

public override bool OnTouchEvent(MotionEvent e)
{
if (IsDrawerOpen(GravityCompat.Start))
{
return base.OnTouchEvent(e);
}
else
{
// With the drawer closed only Up and Down reach the base; any other action, such as Move, closes
// the drawers and is consumed.
if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Down)
{
return base.OnTouchEvent(e);
}

CloseDrawers();
return true;
}
}
}
}
