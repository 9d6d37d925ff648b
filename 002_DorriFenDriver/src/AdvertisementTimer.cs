/*
 * Animates a stroke that is erased along a rounded-rectangle outline as Progress moves toward 1,
 * drawn with SkiaSharp on a Xamarin.Forms canvas view. A change to any bindable property
 * invalidates the surface. OnPaintSurface rebuilds the path and its length measure only after a
 * size allocation or a corner radius change has cleared them. ProgressTo drives Progress through a
 * Xamarin.Forms animation named SkiaProgress. CancelAnimation stores a status and aborts that same
 * named animation, and the completion callback passes the stored status to OnEnded.
 */
using System;
using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace DorriFen.Driver
{
    /// <summary>
    /// Draws the outline as one dash the length of the whole path. Progress 0 shows the full
    /// outline and Progress 1 shows none. The path and its measure are cached until the next
    /// nonzero size allocation or corner radius change.
    /// </summary>
    public class AdvertisementTimer : SKCanvasView
    {
        /// <summary>
        /// Status that OnEnded receives. ProgressTo sets it, and CancelAnimation overwrites it
        /// before aborting, so a cancelled run reports the cancel's status.
        /// </summary>
        private AnimationStatus animationStatus;

        /// <summary>
        /// Cached outline and its length measure. Null means the next paint rebuilds them.
        /// </summary>
        private SKPath sKPath;
        private SKPathMeasure sKPathMeasure;
        /// <summary>
        /// Created on the first paint and reused after that. Its color, width and dash are
        /// reassigned on every paint so that property changes show.
        /// </summary>
        private SKPaint paint;

        /// <summary>
        /// Called from the animation's finished callback, both after a normal end and after an
        /// abort.
        /// </summary>
        public Action<AnimationStatus> OnEnded
        {
            get;
            set;
        }

        /// <summary>
        /// Checks the same animation name that ProgressTo commits and CancelAnimation aborts.
        /// </summary>
        public bool IsAnimating
        {
            get
            {
                return this.AnimationIsRunning("SkiaProgress");
            }
        }

        #region CornerRadius Property

        /// <summary>
        /// GetPath reads only Left as the horizontal radius and Top as the vertical radius; Right
        /// and Bottom are carried along but not used.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(
            "CornerRadius",
            typeof(Thickness),
            typeof(AdvertisementTimer),
            new Thickness(0.0, 0.0, 0.0, 0.0),
            BindingMode.OneWay, null, OnCornerRadius_Changed);

        /// <summary>
        /// A new radius drops the cached path, as a new size does, before the repaint.
        /// </summary>
        private static void OnCornerRadius_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as AdvertisementTimer;
            view.sKPath = null;
            view.sKPathMeasure = null;
            OnProgress_Changed(bindable, oldValue, newValue);
        }

        public Thickness CornerRadius
        {
            get { return (Thickness)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        #endregion
        #region StrokeThickness Property
        /// <summary>
        /// A change repaints with the new width but keeps the cached path.
        /// </summary>
        public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create(
            "StrokeThickness",
            typeof(Double),
            typeof(AdvertisementTimer),
            10d,
            BindingMode.OneWay, null, OnProgress_Changed);

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }
        #endregion
        #region Progress Property

        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(
            "Progress",
            typeof(Double),
            typeof(AdvertisementTimer),
            defaultValue: 0.0,
            defaultBindingMode: BindingMode.OneWay, validateValue: null,
            propertyChanged: OnProgress_Changed);

        /// <summary>
        /// Every bindable property here uses this handler, so any change repaints the control.
        /// CornerRadius reaches it through OnCornerRadius_Changed.
        /// </summary>
        private static void OnProgress_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as AdvertisementTimer;
            view.InvalidateSurface();
        }

        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }
        #endregion
        #region StrokeColor Property
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(
            "StrokeColor",
            typeof(Color),
            typeof(AdvertisementTimer),
            defaultValue: Constants.PROGRESS_COLOR,
            defaultBindingMode: BindingMode.OneWay, validateValue: null,
            propertyChanged: OnProgress_Changed);

        public Color StrokeColor
        {
            get { return (Color)GetValue(StrokeColorProperty); }
            set { SetValue(StrokeColorProperty, value); }
        }
        #endregion

        public void ProgressTo(
            double progress,
            uint length,
            Easing easing,
            AnimationStatus status)
        {
            // Stored before the animation starts, because the completion callback reads this field
            // rather than the argument.
            animationStatus = status;

            // Each frame value is rounded to four decimals, so 0.123456 becomes 0.1235. The
            // completion handler then sets the exact target, unless the animation was cancelled.
            var animation = new Animation(
                v => Progress = Math.Round(v, 4),
                Progress,
                progress,
                easing
            );
            // A 16 ms rate gives about 60 frames a second, and a repeat callback returning false
            // runs a single pass. A cancelled animation keeps its progress but still raises
            // OnEnded, with the status CancelAnimation stored.
            animation.Commit(this, "SkiaProgress", 16, length, easing, (v, c) =>
            {
                // c is true when the animation was aborted, in which case Progress stays at the
                // last rounded frame value.
                if (!c)
                {
                    Progress = progress;
                }
                OnEnded?.Invoke(animationStatus);
            }, () => { return false; });
        }

        public void CancelAnimation(AnimationStatus status = AnimationStatus.Stopped)
        {
            // Must be assigned before the abort, because the abort runs the finished callback,
            // which reads animationStatus.
            animationStatus = status;

            this.AbortAnimation("SkiaProgress");
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Layout can report zero sizes, and those keep the cached path. A real size drops it,
            // so the next paint rebuilds it at the new surface pixel size.
            if (width > 0 && height > 0)
            {
                sKPath = null;
                sKPathMeasure = null;
            }
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            var info = args.Info;
            var canvas = args.Surface.Canvas;
            // Clears the previous frame; otherwise the stroke drawn at an earlier progress would
            // stay visible.
            canvas.Clear();
            canvas.Save();

            // The path is sized from info, which is in surface pixels, not Xamarin.Forms units.
            sKPath = this.sKPath ?? GetPath(canvas, info,
                                            new SKRect(
                                                (float)CornerRadius.Left,
                                                (float)CornerRadius.Top,
                                                (float)CornerRadius.Right,
                                                (float)CornerRadius.Bottom),
                                                (float)StrokeThickness);
            // forceClosed is true, so Length covers the whole loop. For example, a 200 by 100
            // pixel surface with zero radius gives 600.
            sKPathMeasure = sKPathMeasure ?? new SKPathMeasure(sKPath, true, 1.0f);
            paint = paint ?? new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = StrokeColor.ToSKColor(),
                StrokeWidth = (float)StrokeThickness,
                StrokeCap = SKStrokeCap.Square,
                PathEffect = SKPathEffect.CreateDash(
                    new float[] { sKPathMeasure.Length, sKPathMeasure.Length },
                        (float)Progress * sKPathMeasure.Length)
            };

            paint.Color = this.StrokeColor.ToSKColor();
            paint.StrokeWidth = (float)StrokeThickness;
            // The on and off intervals both equal the outline length, and the phase slides the
            // pattern. At Progress 0.25 with length 600 the phase is 150, so the first 450 units
            // are drawn and the last 150 fall in the gap.
            paint.PathEffect = SKPathEffect.CreateDash(
                        new float[] { sKPathMeasure.Length, sKPathMeasure.Length },
                        (float)Progress * sKPathMeasure.Length);
            paint.IsAntialias = true;
            canvas.DrawPath(sKPath, paint);
        }

        /// <summary>
        /// Builds one rounded rectangle covering the whole surface. Its direction sets the order in
        /// which the measure walks the outline, and so the direction in which the visible stroke
        /// shrinks.
        /// </summary>
        private SKPath GetPath(SKCanvas canvas, SKImageInfo info, SKRect cornerRadius, float strokeWidth)
        {
            // With an inset of 0 the outline lies on the surface edges, so half of the stroke
            // width falls outside the canvas.
            var inset = 0;
            var k = new SKPath();
            k.AddRoundRect(
                new SKRoundRect(
                    new SKRect(info.Width + inset, info.Height + inset, 0 - inset, 0 - inset),
                cornerRadius.Left, cornerRadius.Top)
            , SKPathDirection.CounterClockwise);

            return k;
        }
    }
}
