/*
 * Builds a popup in code that shows the credit balance, the credits from an ad, a bonus button and
 * a watch-more button. Most sizes go through the app's "scale" converter or through the Scale
 * markup extensions. The close, bonus and watch-more buttons and the labels bind to CloseCommand,
 * YesCommand, WatchMoreCommand, Credit and Ad on the binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace DorriFen.Driver.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WatchAdSuccessfulPopupPage : RGPopupPage
    {
        public WatchAdSuccessfulPopupPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Needs a "scale" converter in the application resources before the page is built.
        /// </summary>
        private void InitializeComponent()
        {
            var scale = (IValueConverter)Application.Current.Resources["scale"];

            HasSystemPadding = false;
            CloseWhenBackgroundIsClicked = true;
            BackgroundColor = Constants.POPUP_BACKGROUNDCOLOR;

            var frame = new Frame
            {
                BackgroundColor = Constants.SIDE_MENU_TEXTCOLOR,
                HasShadow = false,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsClippedToBounds = true
            };
            frame.SetBinding(Frame.CornerRadiusProperty, ScaleBinding(scale, "height=5"));

            var mainGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            mainGrid.SetBinding(VisualElement.MinimumHeightRequestProperty, ScaleBinding(scale, "height=208"));
            mainGrid.SetBinding(VisualElement.WidthRequestProperty, ScaleBinding(scale, "width=293.33"));
            mainGrid.RowDefinitions.Add(ScaledRow(scale, "height=32"));
            mainGrid.RowDefinitions.Add(ScaledRow(scale, "height=34.67"));
            mainGrid.RowDefinitions.Add(ScaledRow(scale, "height=84.67"));
            mainGrid.RowDefinitions.Add(ScaledRow(scale, "height=21"));
            mainGrid.RowDefinitions.Add(ScaledRow(scale, "height=31.67"));
            mainGrid.RowDefinitions.Add(ScaledRow(scale, "height=18.33"));
            mainGrid.RowDefinitions.Add(ScaledRow(scale, "height=32"));
            mainGrid.RowDefinitions.Add(ScaledRow(scale, "height=30"));

            // Title bar
            var titleButton = new Button
            {
                Text = "Pilot Bonus",
                CornerRadius = 0,
                BackgroundColor = Constants.NAVIGATION_BGCOLOR,
                InputTransparent = true,
                FontFamily = Constants.OPENSANS_BOLD,
                TextColor = Constants.SIDE_MENU_TEXTCOLOR
            };
            Grid.SetRow(titleButton, 0);
            titleButton.SetBinding(Button.FontSizeProperty, ScaleBinding(scale, "fontSize=16"));
            titleButton.Margin = Scaled<Thickness>(new ScaleThickness { Value = "0,0,-1,0" });
            mainGrid.Children.Add(titleButton);

            var closeButton = new ImageButton
            {
                Source = "CloseWhite"
            };
            closeButton.SetBinding(ImageButton.CommandProperty, new Binding("CloseCommand"));
            closeButton.Padding = Scaled<Thickness>(new ScaleThickness { Value = "10,10.33,7.67,10.33" });
            closeButton.HorizontalOptions = LayoutOptions.End;
            closeButton.VerticalOptions = LayoutOptions.Fill;
            closeButton.BackgroundColor = Color.Transparent;
            closeButton.WidthRequest = Scaled<double>(new ScaleWidthDouble { Value = 29.33 });
            mainGrid.Children.Add(closeButton);

            // Current credit balance
            var balanceGrid = new Grid
            {
                RowSpacing = 0
            };
            balanceGrid.ColumnSpacing = Scaled<double>(new ScaleWidthDouble { Value = 4d });
            balanceGrid.HeightRequest = Scaled<double>(new ScaleWidthDouble { Value = 26.67 });
            balanceGrid.Margin = Scaled<Thickness>(new ScaleThickness { Value = "7.67,0,0,0" });
            balanceGrid.HorizontalOptions = LayoutOptions.Start;
            balanceGrid.VerticalOptions = LayoutOptions.Center;
            balanceGrid.ColumnDefinitions.Add(ScaledColumn(scale, "width=19.33"));
            balanceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var balanceBackground = new BoxView();
            Grid.SetColumnSpan(balanceBackground, 2);
            balanceBackground.CornerRadius = Scaled<CornerRadius>(new ScaleCornerRadius { Value = new CornerRadius(5) });
            balanceBackground.BackgroundColor = Color.White;
            balanceGrid.Children.Add(balanceBackground);

            var balanceIcon = new Image
            {
                Source = "CreditIcon",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(balanceIcon, 0);
            balanceIcon.HeightRequest = Scaled<double>(new ScaleHeightDouble { Value = 13d });
            balanceIcon.WidthRequest = Scaled<double>(new ScaleWidthDouble { Value = 13d });
            balanceGrid.Children.Add(balanceIcon);

            var balanceLabel = new Label();
            Grid.SetColumn(balanceLabel, 1);
            balanceLabel.SetBinding(Label.TextProperty, new Binding("Credit", stringFormat: "{0}"));
            balanceLabel.VerticalTextAlignment = TextAlignment.Center;
            balanceLabel.TextColor = Constants.JEEPNEY_DARK_TEXTCOLOR;
            balanceLabel.VerticalOptions = LayoutOptions.Center;
            balanceLabel.HorizontalOptions = LayoutOptions.Start;
            balanceLabel.FontFamily = Constants.OPENSANS_REGULAR;
            balanceLabel.FontSize = Scaled<double>(new ScaleFontSize { Value = 17.67 });
            balanceLabel.Margin = Scaled<Thickness>(new ScaleThickness { Value = "0,0,7.3,0" });
            balanceGrid.Children.Add(balanceLabel);
            mainGrid.Children.Add(balanceGrid);

            // Total credits earned
            var coinImage = new Image
            {
                Source = "LargeCoinIcon",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetRow(coinImage, 2);
            coinImage.HeightRequest = Scaled<double>(new ScaleHeightDouble { Value = 84.33 });
            coinImage.WidthRequest = Scaled<double>(new ScaleWidthDouble { Value = 84.33 });
            coinImage.Margin = Scaled<Thickness>(new ScaleThickness { Value = "49.33,0,0,0" });
            mainGrid.Children.Add(coinImage);

            var totalStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(totalStack, 2);
            totalStack.Margin = Scaled<Thickness>(new ScaleThickness { Value = "147,-10,0,-10" });
            totalStack.Spacing = Scaled<double>(new ScaleHeightDouble { Value = 0d });

            var totalCreditsLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(totalCreditsLabel, 2);
            totalCreditsLabel.SetBinding(Label.TextProperty, new Binding("Ad.total_credits"));
            totalCreditsLabel.FontSize = Scaled<double>(new ScaleFontSize { Value = 60d });
            totalCreditsLabel.FontFamily = Constants.OPENSANS_REGULAR;
            totalCreditsLabel.TextColor = Constants.GRAY_COLOR;
            totalStack.Children.Add(totalCreditsLabel);

            var creditsCaption = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Credits"
            };
            Grid.SetRow(creditsCaption, 2);
            creditsCaption.FontSize = Scaled<double>(new ScaleFontSize { Value = 25d });
            creditsCaption.FontFamily = Constants.OPENSANS_REGULAR;
            creditsCaption.TextColor = Constants.GRAY_COLOR;
            totalStack.Children.Add(creditsCaption);
            mainGrid.Children.Add(totalStack);

            // Bonus multiplier
            var bonusButton = new Button
            {
                Text = "Bonus 5x"
            };
            Grid.SetRow(bonusButton, 4);
            bonusButton.SetBinding(Button.CommandProperty, new Binding("YesCommand"));
            bonusButton.VerticalOptions = LayoutOptions.Center;
            bonusButton.HorizontalOptions = LayoutOptions.Start;
            bonusButton.BackgroundColor = Color.White;
            bonusButton.BorderColor = Color.Black;
            bonusButton.BorderWidth = Scaled<double>(new ScaleHeightDouble { Value = 0.5 });
            bonusButton.SetBinding(VisualElement.WidthRequestProperty, ScaleBinding(new ScaleXAML(), "width=115.67"));
            bonusButton.SetBinding(VisualElement.HeightRequestProperty, ScaleBinding(new ScaleXAML(), "height=31.67"));
            bonusButton.CornerRadius = Scaled<int>(new ScaleHeightInt { Value = 16 });
            bonusButton.InputTransparent = true;
            bonusButton.FontFamily = Constants.OPENSANS_REGULAR;
            bonusButton.TextColor = Constants.WALLET_LIGHTGRAY_COLOR;
            bonusButton.SetBinding(Button.FontSizeProperty, ScaleBinding(scale, "fontSize=25"));
            bonusButton.Margin = Scaled<Thickness>(new ScaleThickness { Value = "40,0,0,0" });
            mainGrid.Children.Add(bonusButton);

            var timesLabel = new Label
            {
                Text = "X",
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Constants.WALLET_LIGHTGRAY_COLOR,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontFamily = Constants.OPENSANS_REGULAR
            };
            Grid.SetRow(timesLabel, 4);
            timesLabel.FontSize = Scaled<double>(new ScaleFontSize { Value = 14.67 });
            timesLabel.Margin = Scaled<Thickness>(new ScaleThickness { Value = "163.33,0,0,0" });
            mainGrid.Children.Add(timesLabel);

            var adCreditGrid = new Grid
            {
                RowSpacing = 0
            };
            Grid.SetRow(adCreditGrid, 4);
            adCreditGrid.ColumnSpacing = Scaled<double>(new ScaleWidthDouble { Value = 4d });
            adCreditGrid.HeightRequest = Scaled<double>(new ScaleWidthDouble { Value = 62d });
            adCreditGrid.Margin = Scaled<Thickness>(new ScaleThickness { Value = "180,0,0,0" });
            adCreditGrid.HorizontalOptions = LayoutOptions.Start;
            adCreditGrid.VerticalOptions = LayoutOptions.Center;
            adCreditGrid.ColumnDefinitions.Add(ScaledColumn(scale, "width=33.67"));
            adCreditGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var adCreditBorder = new BoxView();
            Grid.SetColumnSpan(adCreditBorder, 2);
            adCreditBorder.CornerRadius = Scaled<CornerRadius>(new ScaleCornerRadius { Value = new CornerRadius(16) });
            adCreditBorder.BackgroundColor = Color.Black;
            adCreditGrid.Children.Add(adCreditBorder);

            var adCreditBackground = new BoxView();
            Grid.SetColumnSpan(adCreditBackground, 2);
            adCreditBackground.CornerRadius = Scaled<CornerRadius>(new ScaleCornerRadius { Value = new CornerRadius(15) });
            adCreditBackground.BackgroundColor = Color.White;
            adCreditBackground.Margin = Scaled<Thickness>(new ScaleThickness { Value = "0.5,0.5,0.5,0.5" });
            adCreditGrid.Children.Add(adCreditBackground);

            var adCreditIcon = new Image
            {
                Source = "CreditIcon",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(adCreditIcon, 0);
            adCreditIcon.HeightRequest = Scaled<double>(new ScaleHeightDouble { Value = 21.67 });
            adCreditIcon.WidthRequest = Scaled<double>(new ScaleWidthDouble { Value = 21.67 });
            adCreditGrid.Children.Add(adCreditIcon);

            var adCreditLabel = new Label();
            Grid.SetColumn(adCreditLabel, 1);
            adCreditLabel.SetBinding(Label.TextProperty, new Binding("Ad.credit"));
            adCreditLabel.VerticalTextAlignment = TextAlignment.Center;
            adCreditLabel.TextColor = Constants.WALLET_LIGHTGRAY_COLOR;
            adCreditLabel.VerticalOptions = LayoutOptions.Center;
            adCreditLabel.HorizontalOptions = LayoutOptions.Start;
            adCreditLabel.FontFamily = Constants.OPENSANS_REGULAR;
            adCreditLabel.FontSize = Scaled<double>(new ScaleFontSize { Value = 25d });
            adCreditLabel.Margin = Scaled<Thickness>(new ScaleThickness { Value = "0,0,7.3,0" });
            adCreditGrid.Children.Add(adCreditLabel);
            mainGrid.Children.Add(adCreditGrid);

            // Watch more
            var watchMoreGrid = new Grid
            {
                RowSpacing = 0
            };
            Grid.SetRow(watchMoreGrid, 6);
            watchMoreGrid.ColumnSpacing = Scaled<double>(new ScaleWidthDouble { Value = 4d });
            watchMoreGrid.HeightRequest = Scaled<double>(new ScaleWidthDouble { Value = 62d });
            watchMoreGrid.Margin = Scaled<Thickness>(new ScaleThickness { Value = "7.67,0,0,0" });
            watchMoreGrid.HorizontalOptions = LayoutOptions.Center;
            watchMoreGrid.VerticalOptions = LayoutOptions.Center;
            watchMoreGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = Scaled<GridLength>(new ScaleGridWidth { Value = 32.67 }) });
            watchMoreGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = Scaled<GridLength>(new ScaleGridWidth { Value = 0.67 }) });
            watchMoreGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = Scaled<GridLength>(new ScaleGridWidth { Value = 114.33 }) });

            var watchMoreIcon = new Image
            {
                Source = "WatchMoreIcon",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(watchMoreIcon, 0);
            watchMoreIcon.HeightRequest = Scaled<double>(new ScaleHeightDouble { Value = 12.33 });
            watchMoreIcon.WidthRequest = Scaled<double>(new ScaleWidthDouble { Value = 10.67 });
            watchMoreGrid.Children.Add(watchMoreIcon);

            var watchMoreSeparator = new BoxView
            {
                BackgroundColor = Constants.WATCHMORE_COLOR,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetColumn(watchMoreSeparator, 1);
            watchMoreGrid.Children.Add(watchMoreSeparator);

            var watchMoreLabel = new Label
            {
                Text = "Watch More",
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Constants.JEEPNEY_DARK_TEXTCOLOR,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontFamily = Constants.OPENSANS_REGULAR
            };
            Grid.SetColumn(watchMoreLabel, 2);
            watchMoreLabel.FontSize = Scaled<double>(new ScaleFontSize { Value = 13.33 });
            watchMoreLabel.Margin = Scaled<Thickness>(new ScaleThickness { Value = "0,0,0,0" });
            watchMoreGrid.Children.Add(watchMoreLabel);

            var watchMoreButton = new Button();
            Grid.SetColumnSpan(watchMoreButton, 3);
            watchMoreButton.CornerRadius = Scaled<int>(new ScaleHeightInt { Value = 5 });
            watchMoreButton.BackgroundColor = Color.Transparent;
            watchMoreButton.BorderColor = Constants.WATCHMORE_COLOR;
            watchMoreButton.BorderWidth = Scaled<double>(new ScaleHeightDouble { Value = 0.67 });
            watchMoreButton.SetBinding(Button.CommandProperty, new Binding("WatchMoreCommand"));
            watchMoreGrid.Children.Add(watchMoreButton);
            mainGrid.Children.Add(watchMoreGrid);

            frame.Content = mainGrid;
            Content = frame;
        }

        private static BindingBase ScaleBinding(IValueConverter scale, string parameter)
        {
            // Path "." hands the converter the binding context itself, and a parameter such as
            // "height=5" picks the dimension and its base value.
            return new Binding(".", converter: scale, converterParameter: parameter);
        }

        private static RowDefinition ScaledRow(IValueConverter scale, string parameter)
        {
            var row = new RowDefinition();
            row.SetBinding(RowDefinition.HeightProperty, ScaleBinding(scale, parameter));
            return row;
        }

        private static ColumnDefinition ScaledColumn(IValueConverter scale, string parameter)
        {
            var column = new ColumnDefinition();
            column.SetBinding(ColumnDefinition.WidthProperty, ScaleBinding(scale, parameter));
            return column;
        }

        private static T Scaled<T>(IMarkupExtension extension)
        {
            // ProvideValue gets no service provider, so every extension passed here must work
            // without one.
            return (T)extension.ProvideValue(null);
        }
    }
}
