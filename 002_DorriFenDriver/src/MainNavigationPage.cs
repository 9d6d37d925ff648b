using System.Windows.Input;
using DorriFen.Driver.ViewModels;
using Xamarin.Forms;

namespace DorriFen.Driver
{
    /// <summary>
    /// Page with the app's own navigation bar: it applies the "NavigationBar" control template
    /// from the application resources (a page may swap in another, e.g. "ProfilePageNav"), whose
    /// TemplateBindings read the properties below. The hardware back button is offered to the
    /// view model first.
    /// </summary>
    public class MainNavigationPage : ContentPage
    {
        public static readonly BindableProperty PageTitleProperty = Create<string>(nameof(PageTitle), null);
        public static readonly BindableProperty NavBackgroundColorProperty = Create(nameof(NavBackgroundColor), Color.Transparent);
        public static readonly BindableProperty NavOpacityProperty = Create(nameof(NavOpacity), 1d);
        public static readonly BindableProperty NavImageProperty = Create<ImageSource>(nameof(NavImage), null);
        public static readonly BindableProperty TitleVerticalOptionsProperty = Create(nameof(TitleVerticalOptions), LayoutOptions.Fill);
        public static readonly BindableProperty TitleHorizontalOptionsProperty = Create(nameof(TitleHorizontalOptions), LayoutOptions.Fill);
        public static readonly BindableProperty TitleHeightRequestProperty = Create(nameof(TitleHeightRequest), -1d);
        public static readonly BindableProperty TitleFontFamilyProperty = Create<string>(nameof(TitleFontFamily), null, b => Constants.OPENSANS_REGULAR);
        public static readonly BindableProperty TitleFontSizeProperty = Create(nameof(TitleFontSize), 0d, b => ScaleCS.ScaleFont(19d));
        public static readonly BindableProperty TitleFontColorProperty = Create(nameof(TitleFontColor), Color.White);
        public static readonly BindableProperty LeftIconProperty = Create<ImageSource>(nameof(LeftIcon), null);
        public static readonly BindableProperty LeftButtonCommandProperty = Create<ICommand>(nameof(LeftButtonCommand), null);
        public static readonly BindableProperty RightIconProperty = Create<ImageSource>(nameof(RightIcon), null);
        public static readonly BindableProperty RightTextProperty = Create<string>(nameof(RightText), null);
        public static readonly BindableProperty RightTextColorProperty = Create(nameof(RightTextColor), Color.White);
        public static readonly BindableProperty RightFontSizeProperty = Create(nameof(RightFontSize), 0d, b => ScaleCS.ScaleFont(14d));
        public static readonly BindableProperty RightButtonCommandProperty = Create<ICommand>(nameof(RightButtonCommand), null);
        public static readonly BindableProperty RightButtonColorProperty = Create(nameof(RightButtonColor), Color.Transparent);
        public static readonly BindableProperty RightButtonWidthProperty = Create(nameof(RightButtonWidth), 0d, b => ScaleCS.ScaleWidth(40d));
        public static readonly BindableProperty RightButtonHeightProperty = Create(nameof(RightButtonHeight), 0d, b => ScaleCS.ScaleHeight(41d));
        public static readonly BindableProperty RightButtonMarginProperty = Create(nameof(RightButtonMargin), new Thickness(0));
        public static readonly BindableProperty RightButtonCornerRadiusProperty = Create(nameof(RightButtonCornerRadius), 0);
        public static readonly BindableProperty IsLoadingProperty = Create(nameof(IsLoading), false);
        public static readonly BindableProperty LoadingColorProperty = Create(nameof(LoadingColor), Color.Default, b => Constants.NAVIGATION_BGCOLOR);
        public static readonly BindableProperty LoadingBackgroundColorProperty = Create(nameof(LoadingBackgroundColor), Color.Default, b => Constants.LOADING_BACKGROUNDCOLOR);

        public MainNavigationPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            if (Application.Current != null && Application.Current.Resources.TryGetValue("NavigationBar", out var template))
            {
                ControlTemplate = template as ControlTemplate;
            }
        }

        public string PageTitle { get => (string)GetValue(PageTitleProperty); set => SetValue(PageTitleProperty, value); }
        public Color NavBackgroundColor { get => (Color)GetValue(NavBackgroundColorProperty); set => SetValue(NavBackgroundColorProperty, value); }
        public double NavOpacity { get => (double)GetValue(NavOpacityProperty); set => SetValue(NavOpacityProperty, value); }
        public ImageSource NavImage { get => (ImageSource)GetValue(NavImageProperty); set => SetValue(NavImageProperty, value); }
        public LayoutOptions TitleVerticalOptions { get => (LayoutOptions)GetValue(TitleVerticalOptionsProperty); set => SetValue(TitleVerticalOptionsProperty, value); }
        public LayoutOptions TitleHorizontalOptions { get => (LayoutOptions)GetValue(TitleHorizontalOptionsProperty); set => SetValue(TitleHorizontalOptionsProperty, value); }
        public double TitleHeightRequest { get => (double)GetValue(TitleHeightRequestProperty); set => SetValue(TitleHeightRequestProperty, value); }
        public string TitleFontFamily { get => (string)GetValue(TitleFontFamilyProperty); set => SetValue(TitleFontFamilyProperty, value); }
        public double TitleFontSize { get => (double)GetValue(TitleFontSizeProperty); set => SetValue(TitleFontSizeProperty, value); }
        public Color TitleFontColor { get => (Color)GetValue(TitleFontColorProperty); set => SetValue(TitleFontColorProperty, value); }
        public ImageSource LeftIcon { get => (ImageSource)GetValue(LeftIconProperty); set => SetValue(LeftIconProperty, value); }
        public ICommand LeftButtonCommand { get => (ICommand)GetValue(LeftButtonCommandProperty); set => SetValue(LeftButtonCommandProperty, value); }
        public ImageSource RightIcon { get => (ImageSource)GetValue(RightIconProperty); set => SetValue(RightIconProperty, value); }
        public string RightText { get => (string)GetValue(RightTextProperty); set => SetValue(RightTextProperty, value); }
        public Color RightTextColor { get => (Color)GetValue(RightTextColorProperty); set => SetValue(RightTextColorProperty, value); }
        public double RightFontSize { get => (double)GetValue(RightFontSizeProperty); set => SetValue(RightFontSizeProperty, value); }
        public ICommand RightButtonCommand { get => (ICommand)GetValue(RightButtonCommandProperty); set => SetValue(RightButtonCommandProperty, value); }
        public Color RightButtonColor { get => (Color)GetValue(RightButtonColorProperty); set => SetValue(RightButtonColorProperty, value); }
        public double RightButtonWidth { get => (double)GetValue(RightButtonWidthProperty); set => SetValue(RightButtonWidthProperty, value); }
        public double RightButtonHeight { get => (double)GetValue(RightButtonHeightProperty); set => SetValue(RightButtonHeightProperty, value); }
        public Thickness RightButtonMargin { get => (Thickness)GetValue(RightButtonMarginProperty); set => SetValue(RightButtonMarginProperty, value); }
        public int RightButtonCornerRadius { get => (int)GetValue(RightButtonCornerRadiusProperty); set => SetValue(RightButtonCornerRadiusProperty, value); }
        public bool IsLoading { get => (bool)GetValue(IsLoadingProperty); set => SetValue(IsLoadingProperty, value); }
        public Color LoadingColor { get => (Color)GetValue(LoadingColorProperty); set => SetValue(LoadingColorProperty, value); }
        public Color LoadingBackgroundColor { get => (Color)GetValue(LoadingBackgroundColorProperty); set => SetValue(LoadingBackgroundColorProperty, value); }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is ViewModelBase viewModel && !viewModel.OnBackButtonPressed())
            {
                return true;
            }
            return base.OnBackButtonPressed();
        }

        static BindableProperty Create<T>(string name, T defaultValue, BindableProperty.CreateDefaultValueDelegate creator = null)
        {
            return BindableProperty.Create(name, typeof(T), typeof(MainNavigationPage), defaultValue, defaultValueCreator: creator);
        }
    }
}
