using Xamarin.Forms;

namespace DorriFen.Driver
{
    /// <summary>A centred activity indicator that spins while IsLoading, in LoadingColor.</summary>
    public class LoadingView : ContentView
    {
        public static readonly BindableProperty IsLoadingProperty = BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(LoadingView), false);
        public static readonly BindableProperty LoadingColorProperty = BindableProperty.Create(nameof(LoadingColor), typeof(Color), typeof(LoadingView), Color.Default);

        public LoadingView()
        {
            var indicator = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(IsLoading), source: this));
            indicator.SetBinding(ActivityIndicator.ColorProperty, new Binding(nameof(LoadingColor), source: this));
            Content = indicator;
        }

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        public Color LoadingColor
        {
            get { return (Color)GetValue(LoadingColorProperty); }
            set { SetValue(LoadingColorProperty, value); }
        }
    }
}
