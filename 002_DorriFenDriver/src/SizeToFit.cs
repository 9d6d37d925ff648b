/*
 * Fits a Label's text to its width by scaling the font. Setting On hooks the label's SizeChanged
 * and Text changes to OnLabelChanged. OnLabelChanged records the first font size it sees as the
 * base, measures the text at that size with unlimited room, and multiplies the base by the ratio
 * of available width to needed width. The base is stored on the label itself, so each run starts
 * from the same size rather than from the last fitted one.
 */
using System;
using Xamarin.Forms;

namespace DorriFen.Driver
{
    /// <summary>
    /// Attached properties for a Label: On shrinks the font until the text fits the label's width;
    /// CanExpand also lets it grow past the size the label was given.
    /// </summary>
    public static class SizeToFit
    {
        public static readonly BindableProperty OnProperty = BindableProperty.CreateAttached("On", typeof(bool), typeof(SizeToFit), false,
            propertyChanged: OnOnChanged);
        /// <summary>
        /// Defaults to true, so unless it is set to false, short text is enlarged to fill the
        /// width.
        /// </summary>
        public static readonly BindableProperty CanExpandProperty = BindableProperty.CreateAttached("CanExpand", typeof(bool), typeof(SizeToFit), true);
        /// <summary>
        /// Private attached value that holds the label's font size before any fitting; 0 means it
        /// has not been recorded yet.
        /// </summary>
        static readonly BindableProperty BaseFontSizeProperty = BindableProperty.CreateAttached("BaseFontSize", typeof(double), typeof(SizeToFit), 0d);

        public static bool GetOn(BindableObject view) => (bool)view.GetValue(OnProperty);
        public static void SetOn(BindableObject view, bool value) => view.SetValue(OnProperty, value);
        public static bool GetCanExpand(BindableObject view) => (bool)view.GetValue(CanExpandProperty);
        public static void SetCanExpand(BindableObject view, bool value) => view.SetValue(CanExpandProperty, value);

        static void OnOnChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Targets that are not a Label are ignored.
            if (!(bindable is Label label))
            {
                return;
            }
            if ((bool)newValue)
            {
                label.SizeChanged += OnLabelChanged;
                label.PropertyChanged += OnLabelPropertyChanged;
            }
            else
            {
                // Turning On off detaches the handlers but leaves the last fitted font size in
                // place.
                label.SizeChanged -= OnLabelChanged;
                label.PropertyChanged -= OnLabelPropertyChanged;
            }
        }

        static void OnLabelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Label.TextProperty.PropertyName)
            {
                OnLabelChanged(sender, EventArgs.Empty);
            }
        }

        static void OnLabelChanged(object sender, EventArgs e)
        {
            var label = (Label)sender;
            // Skips the fit before the first layout, while the width is still unknown, and when
            // the text is empty.
            if (label.Width <= 0 || string.IsNullOrEmpty(label.Text))
            {
                return;
            }
            var baseSize = (double)label.GetValue(BaseFontSizeProperty);
            if (baseSize <= 0)
            {
                baseSize = label.FontSize;
                label.SetValue(BaseFontSizeProperty, baseSize);
            }
            // Reset to the base before measuring, so the measurement is not taken of text that was
            // already shrunk.
            label.FontSize = baseSize;
            var needed = label.Measure(double.PositiveInfinity, double.PositiveInfinity).Request.Width;
            if (needed <= 0)
            {
                return;
            }
            // Example: base 20, a label 100 wide, and text that needs 160 at size 20 give 20 * 100
            // / 160 = 12.5. If the text needs only 50, fitted is 40, which is used only when
            // CanExpand is true; otherwise the base 20 stays.
            var fitted = baseSize * label.Width / needed;
            label.FontSize = GetCanExpand(label) ? fitted : Math.Min(baseSize, fitted);
        }
    }
}
