/*
 * Builds the driver's wallet screen entirely in code. It has a navigation bar with a Collect
 * button, a swipeable three-panel header (today's voucher count, a four-box voucher-code entry,
 * earnings), Active/Claimed tabs and a paged voucher list. Nearly every property comes from a
 * binding against the page's BindingContext. Triggers watch its fields (progress_tab, wallet_tab,
 * is_voucher_loading, has_voucher, todays_voucher) to recolor, swap or hide views. Sizes come from
 * ScaleXAML bindings built by Scale or ScaledBinding. Static factories build the header panels and
 * controls, while the list cells are built by instance methods because they need the page's styles
 * and the page itself as a binding source.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorriFen.Driver.Helpers;
using System;
using DorriFen.Driver.Models;
using DorriFen.Driver.ViewModels;
using Plugin.FirebasePushNotification;
using Microsoft.AppCenter.Analytics;
using DorriFen.Driver.Behaviors;
using CarouselView.FormsPlugin.Abstractions;
using Syncfusion.ListView.XForms;
using System.Net.Http;

namespace DorriFen.Driver.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WalletPage : MainNavigationPage
    {
        /// <summary>
        /// Set to this page in InitializeComponent.
        /// </summary>
        private WalletPage mainPage;
        private CarouselViewControl carouselView;
        /// <summary>
        /// The tab controls are Buttons made by CreateWalletTab, kept here after construction.
        /// </summary>
        private Button activeLabel;
        private Button claimedLabel;
        private Label fetching;
        private Label noVoucher;
        private SfListView list;

        /// <summary>
        /// The InitializeComponent called here is the hand-written method below, not XAML loading.
        /// It creates every view, style and binding, and these resolve against whatever
        /// BindingContext the page later gets.
        /// </summary>
        public WalletPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the page in one pass: nav-bar settings, a trigger that greys the Collect button
        /// and whitens its text while todays_voucher is "0", the HeaderLabel/ValueLabel styles
        /// later fetched by CreateLabel, then a 10-row, 2-column grid. Rows 1–3 hold the carousel,
        /// 4 its dots, 6 the tabs, 7 their underlines, 8 the list with the Fetching and No Voucher
        /// notices in the same cell. Triggers hide the list while loading and when loading ended
        /// with no vouchers. Each appearing item goes to VoucherListPaginationCommand, so
        /// BindingContext must be a WalletPageViewModel by then or the cast throws.
        /// </summary>
        private void InitializeComponent()
        {
            mainPage = this;

            SetValue(MainNavigationPage.PageTitleProperty, "Ride");
            SetValue(MainNavigationPage.NavBackgroundColorProperty, Constants.NAVIGATION_BGCOLOR);
            SetValue(MainNavigationPage.LeftIconProperty, "BurgerIcon");
            SetBinding(MainNavigationPage.LeftButtonCommandProperty, new Binding("BurgerCommand"));
            SetValue(MainNavigationPage.RightTextProperty, "Collect");
            SetValue(MainNavigationPage.RightButtonColorProperty, Color.White);
            SetValue(MainNavigationPage.RightTextColorProperty, Constants.THEME_TEXTCOLOR);
            SetBinding(MainNavigationPage.RightFontSizeProperty, Scale("fontSize=12"));
            SetBinding(MainNavigationPage.RightButtonWidthProperty, Scale("width=50"));
            SetBinding(MainNavigationPage.RightButtonHeightProperty, Scale("height=26.7"));
            SetBinding(MainNavigationPage.RightButtonMarginProperty, Scale("thickness=0,0,5.7,5.7"));
            SetBinding(MainNavigationPage.RightButtonCornerRadiusProperty, Scale("height=3"));
            SetBinding(MainNavigationPage.RightButtonCommandProperty, new Binding("CheckoutCommand"));
            SetBinding(MainNavigationPage.IsLoadingProperty, new Binding("IsLoading"));
            SetBinding(MainNavigationPage.TitleFontSizeProperty, Scale("fontSize=19"));
            SetValue(MainNavigationPage.TitleFontColorProperty, Color.White);

            var collectTrigger = CreateTrigger(typeof(MainNavigationPage), "todays_voucher", "0",
                MainNavigationPage.RightButtonColorProperty, Constants.WALLET_GRAY_BACKGROUNDCOLOR);
            collectTrigger.Setters.Add(new Setter { Property = MainNavigationPage.RightTextColorProperty, Value = Color.White });
            Triggers.Add(collectTrigger);

            var headerLabel = new Style(typeof(Label));
            headerLabel.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            headerLabel.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End });
            headerLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Scale("fontSize=11") });
            headerLabel.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = Constants.OPENSANS_BOLD });
            headerLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Constants.WALLET_TITLE_TEXTCOLOR });
            Resources.Add("HeaderLabel", headerLabel);

            var valueLabel = new Style(typeof(Label));
            valueLabel.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            valueLabel.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start });
            valueLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Scale("fontSize=11") });
            valueLabel.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = Constants.OPENSANS_REGULAR });
            valueLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Constants.WALLET_TITLE_TEXTCOLOR });
            Resources.Add("ValueLabel", valueLabel);

            var mainGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            mainGrid.RowDefinitions.Add(ScaledRow("height=6.7"));
            mainGrid.RowDefinitions.Add(ScaledRow("height=20.7"));
            mainGrid.RowDefinitions.Add(ScaledRow("height=51.7"));
            mainGrid.RowDefinitions.Add(ScaledRow("height=21.7"));
            mainGrid.RowDefinitions.Add(ScaledRow("height=14.7"));
            mainGrid.RowDefinitions.Add(ScaledRow("height=9"));
            mainGrid.RowDefinitions.Add(ScaledRow("height=19"));
            mainGrid.RowDefinitions.Add(ScaledRow("height=1.6"));
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = Constants.END_HEIGHT });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            carouselView = new CarouselViewControl
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(carouselView, 1);
            Grid.SetRowSpan(carouselView, 3);
            Grid.SetColumnSpan(carouselView, 2);
            carouselView.SetBinding(CarouselViewControl.PositionProperty, new Binding("progress_tab"));
            carouselView.SetValue(CarouselViewControl.ItemsSourceProperty, new View[]
            {
                CreateVouchersPage(),
                CreateVoucherCodePage(),
                CreateEarningsPage()
            });
            mainGrid.Children.Add(carouselView);

            var indicators = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(indicators, 4);
            Grid.SetColumnSpan(indicators, 2);
            indicators.Children.Add(CreatePageIndicator("0"));
            indicators.Children.Add(CreatePageIndicator("1"));
            indicators.Children.Add(CreatePageIndicator("2"));
            mainGrid.Children.Add(indicators);

            activeLabel = CreateWalletTab("Active", 0, "0");
            mainGrid.Children.Add(activeLabel);

            claimedLabel = CreateWalletTab("Claimed", 1, "1");
            mainGrid.Children.Add(claimedLabel);

            mainGrid.Children.Add(CreateTabUnderline(0, "0"));
            mainGrid.Children.Add(CreateTabUnderline(1, "1"));

            fetching = CreateListNotice("Fetching Vouchers...");
            fetching.SetBinding(VisualElement.IsVisibleProperty, new Binding("is_voucher_loading"));
            mainGrid.Children.Add(fetching);

            noVoucher = CreateListNotice("No Voucher Available...");
            noVoucher.IsVisible = false;
            noVoucher.Triggers.Add(CreateTrigger(typeof(Label), "has_voucher", "false", VisualElement.IsVisibleProperty, true));
            mainGrid.Children.Add(noVoucher);

            list = new SfListView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Constants.WALLET_LIST_BACKGROUNDCOLOR
            };
            Grid.SetRow(list, 8);
            Grid.SetColumn(list, 0);
            Grid.SetColumnSpan(list, 2);
            list.SetValue(SfListView.IsScrollBarVisibleProperty, false);
            list.SetBinding(SfListView.ItemsSourceProperty, new Binding("vouchers"));
            list.SetBinding(Xamarin.Forms.Layout.PaddingProperty, Scale("thickness=0,0,0,5"));
            list.SetBinding(SfListView.ItemSizeProperty, Scale("height=95"));
            list.SetValue(SfListView.SelectionBackgroundColorProperty, Color.Transparent);
            list.HeaderSize = (double)((IMarkupExtension)new ScaleHeightDouble { Value = 15d }).ProvideValue(null);
            list.SetValue(SfListView.IsStickyHeaderProperty, false);
            list.Triggers.Add(CreateTrigger(typeof(SfListView), "is_voucher_loading", "true", VisualElement.IsVisibleProperty, false));

            var emptyListTrigger = new MultiTrigger(typeof(SfListView));
            emptyListTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("is_voucher_loading"), Value = "false" });
            emptyListTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("has_voucher"), Value = "false" });
            emptyListTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            list.Triggers.Add(emptyListTrigger);

            var headerContent = new VoucherHeaderTemplate { root = this };
            var headerTemplate = new DataTemplate(headerContent.LoadDataTemplate);
            headerContent.parentValues = new object[] { headerTemplate, list, mainGrid, this };
            list.SetValue(SfListView.HeaderTemplateProperty, headerTemplate);

            var itemContent = new VoucherItemTemplate { root = this };
            var itemTemplate = new DataTemplate(itemContent.LoadDataTemplate);
            itemContent.parentValues = new object[] { itemTemplate, list, mainGrid, this };
            list.SetValue(SfListView.ItemTemplateProperty, itemTemplate);
            list.ItemAppearing += (s, e) => ((WalletPageViewModel)BindingContext).VoucherListPaginationCommand.Execute(e.ItemData);

            mainGrid.Children.Add(list);

            SetValue(ContentPage.ContentProperty, mainGrid);
        }

        /// <summary>
        /// First carousel panel: the "Vouchers" title above the todays_voucher count. Its three
        /// rows (20.7, 51.7, 21.7 before scaling) match main-grid rows 1–3, which the carousel
        /// spans, so the panel fills the carousel exactly.
        /// </summary>
        private static View CreateVouchersPage()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            grid.RowDefinitions.Add(ScaledRow("height=20.7"));
            grid.RowDefinitions.Add(ScaledRow("height=51.7"));
            grid.RowDefinitions.Add(ScaledRow("height=21.7"));

            var title = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                BackgroundColor = Color.Transparent,
                Text = "Vouchers",
                FontFamily = Constants.OPENSANS_REGULAR,
                TextColor = Constants.WALLET_TITLE_TEXTCOLOR,
                IsVisible = true
            };
            Grid.SetRow(title, 0);
            title.SetBinding(Label.FontSizeProperty, Scale("fontSize=14"));
            title.SetBinding(View.MarginProperty, Scale("thickness=0,0,0,0"));
            grid.Children.Add(title);

            var count = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
                IsVisible = true,
                FontFamily = Constants.OPENSANS_LIGHT,
                TextColor = Constants.WALLET_TITLE_TEXTCOLOR
            };
            Grid.SetRow(count, 1);
            // This count is the same todays_voucher value the Collect-button trigger compares with
            // "0".
            count.SetBinding(Label.TextProperty, new Binding("todays_voucher"));
            count.SetBinding(Label.FontSizeProperty, Scale("fontSize=52"));
            // The parameter carries two thickness sets split by "|"; ScaleXAML decides which
            // applies. The negative top lifts the 52-size number.
            count.SetBinding(View.MarginProperty, Scale("thickness=0,-14,0,0|0,0,0,0"));
            grid.Children.Add(count);

            // Wrapped in a ContentView so the carousel receives a View item like the other two
            // panels.
            return new ContentView { Content = grid };
        }

        /// <summary>
        /// Second carousel panel: four one-character entries bound to voucherCode[0] to [3] and a
        /// check button running CheckVoucherCodeCommand. Column 0 (37.3) pads the left, columns 1–4
        /// (41 each) hold the entries, column 5 (60.7) the button, and the star column takes the
        /// rest.
        /// </summary>
        private static View CreateVoucherCodePage()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            // Unlike the other panels, column spacing is scaled here, setting the gaps between the
            // code boxes.
            grid.SetBinding(Grid.ColumnSpacingProperty, Scale("width=7"));
            grid.RowDefinitions.Add(ScaledRow("height=31"));
            grid.RowDefinitions.Add(ScaledRow("height=41.6"));
            grid.RowDefinitions.Add(ScaledRow("height=21.7"));
            grid.ColumnDefinitions.Add(ScaledColumn("width=37.3"));
            grid.ColumnDefinitions.Add(ScaledColumn("width=41"));
            grid.ColumnDefinitions.Add(ScaledColumn("width=41"));
            grid.ColumnDefinitions.Add(ScaledColumn("width=41"));
            grid.ColumnDefinitions.Add(ScaledColumn("width=41"));
            grid.ColumnDefinitions.Add(ScaledColumn("width=60.7"));
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var title = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
                Text = "Enter Voucher",
                FontFamily = Constants.OPENSANS_LIGHT,
                TextColor = Constants.WALLET_TITLE_TEXTCOLOR
            };
            Grid.SetRow(title, 0);
            // The title spans all seven columns so it centers over the full width, not over one
            // box.
            Grid.SetColumnSpan(title, 7);
            title.SetBinding(Label.FontSizeProperty, Scale("fontSize=15"));
            title.SetBinding(View.MarginProperty, Scale("thickness=0,0,0,0"));
            title.SetBinding(VisualElement.HeightRequestProperty, Scale("height=26"));
            grid.Children.Add(title);

            // The index strings match positions in grid.Children: the title is child 0 and the
            // entries are children 1 to 4. The first entry's next is "2", the second entry, and
            // the last has no next. Adding a child before the entries shifts those positions.
            grid.Children.Add(CreateCodeEntry(1, "voucherCode[0]", "2", null));
            grid.Children.Add(CreateCodeEntry(2, "voucherCode[1]", "3", "1"));
            grid.Children.Add(CreateCodeEntry(3, "voucherCode[2]", "4", "2"));
            grid.Children.Add(CreateCodeEntry(4, "voucherCode[3]", null, "3"));

            grid.Children.Add(CreateCodeUnderline(1));
            grid.Children.Add(CreateCodeUnderline(2));
            grid.Children.Add(CreateCodeUnderline(3));
            grid.Children.Add(CreateCodeUnderline(4));

            var checkButton = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                Source = "WalletCheckVoucherIcon",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.Fill
            };
            Grid.SetRow(checkButton, 1);
            Grid.SetColumn(checkButton, 5);
            checkButton.SetBinding(VisualElement.WidthRequestProperty, Scale("width=45.3"));
            checkButton.SetBinding(VisualElement.HeightRequestProperty, Scale("height=46.3"));
            checkButton.SetBinding(ImageButton.CommandProperty, new Binding("CheckVoucherCodeCommand"));
            // The negative margin lets the 45.3×46.3 image reach slightly past its cell.
            checkButton.SetBinding(View.MarginProperty, Scale("thickness=-2,-3,-2,-3"));
            grid.Children.Add(checkButton);

            return new ContentView { Content = grid };
        }

        /// <summary>
        /// Third carousel panel: earned_voucher followed by ".00" and "PHP" in one horizontal stack
        /// so they read as one amount, with a rate line beneath. The cents are always the literal
        /// ".00", so an earned_voucher of 30 shows as "30.00 PHP".
        /// </summary>
        private static View CreateEarningsPage()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            grid.RowDefinitions.Add(ScaledRow("height=20.7"));
            grid.RowDefinitions.Add(ScaledRow("height=51.7"));
            grid.RowDefinitions.Add(ScaledRow("height=21.7"));

            var amount = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(amount, 1);

            var earned = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                BackgroundColor = Color.Transparent,
                FontFamily = Constants.OPENSANS_LIGHT,
                TextColor = Constants.WALLET_TITLE_TEXTCOLOR
            };
            earned.SetBinding(Label.TextProperty, new Binding("earned_voucher"));
            earned.SetBinding(Label.FontSizeProperty, Scale("fontSize=52"));
            // The negative top margin lifts the large number; the cents (-8) and currency (+4.7)
            // use other offsets so the three sizes line up.
            earned.SetBinding(View.MarginProperty, Scale("thickness=0,-12,0,0"));
            amount.Children.Add(earned);

            var cents = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                Text = ".00",
                FontFamily = Constants.OPENSANS_LIGHT,
                TextColor = Constants.WALLET_TITLE_TEXTCOLOR
            };
            cents.SetBinding(Label.FontSizeProperty, Scale("fontSize=28.3"));
            cents.SetBinding(View.MarginProperty, Scale("thickness=0,-8,0,0"));
            amount.Children.Add(cents);

            var currency = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                Text = "PHP",
                FontFamily = Constants.OPENSANS_REGULAR,
                TextColor = Constants.WALLET_TITLE_TEXTCOLOR
            };
            currency.SetBinding(Label.FontSizeProperty, Scale("fontSize=12"));
            currency.SetBinding(View.MarginProperty, Scale("thickness=6,4.7,0,0"));
            amount.Children.Add(currency);

            grid.Children.Add(amount);

            var rate = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "P 10.00 per voucher",
                FontFamily = Constants.OPENSANS_REGULAR,
                TextColor = Constants.WALLET_DESCRIPTION_TEXTCOLOR
            };
            Grid.SetRow(rate, 2);
            rate.SetBinding(Label.FontSizeProperty, Scale("fontSize=10"));
            grid.Children.Add(rate);

            return new ContentView { Content = grid };
        }

        /// <summary>
        /// Makes one code box in row 1 of the code grid. path picks its voucherCode slot, and
        /// ReturnType Next puts a Next key on the keyboard.
        /// </summary>
        private static CustomEntry CreateCodeEntry(int column, string path, string nextIndex, string prevIndex)
        {
            var entry = new CustomEntry
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                Keyboard = Keyboard.Text,
                FontFamily = Constants.OPENSANS_REGULAR,
                ReturnType = ReturnType.Next,
                TextColor = Constants.WALLET_TITLE_TEXTCOLOR
            };
            Grid.SetRow(entry, 1);
            Grid.SetColumn(entry, column);
            entry.SetBinding(Entry.TextProperty, new Binding(path));
            entry.SetBinding(Entry.FontSizeProperty, Scale("fontSize=38"));
            entry.SetBinding(View.MarginProperty, Scale("thickness=0,-5,0,-5"));

            // A null index leaves that behavior field at its default, as for the first box (no
            // previous) and the last (no next).
            var behavior = new LetterEntryBehavior();
            if (nextIndex != null)
                behavior.childrenNextIndex = nextIndex;
            if (prevIndex != null)
                behavior.childrenPrevIndex = prevIndex;
            entry.Behaviors.Add(behavior);

            return entry;
        }

        /// <summary>
        /// Sits in the same cell as its entry, aligned to the bottom so it draws a line under the
        /// character; its height is scaled from 1.
        /// </summary>
        private static BoxView CreateCodeUnderline(int column)
        {
            var underline = new BoxView
            {
                BackgroundColor = Constants.THEME_TEXTCOLOR,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(underline, 1);
            Grid.SetColumn(underline, column);
            underline.SetBinding(VisualElement.HeightRequestProperty, Scale("height=1"));
            return underline;
        }

        /// <summary>
        /// One carousel dot. A 6×6 button with corner radius 3, half its side, gives a circle that
        /// is outlined by default and filled when progress_tab matches position ("0", "1" or "2").
        /// </summary>
        private static Grid CreatePageIndicator(string position)
        {
            var container = new Grid { VerticalOptions = LayoutOptions.Fill };
            // The indicator stack has zero spacing, so this 24.3-wide container sets the distance
            // between dots.
            container.SetBinding(VisualElement.WidthRequestProperty, Scale("width=24.3"));

            var dot = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BorderColor = Constants.THEME_TEXTCOLOR,
                BackgroundColor = Color.Transparent
            };
            dot.SetBinding(VisualElement.WidthRequestProperty, Scale("width=6"));
            dot.SetBinding(VisualElement.HeightRequestProperty, Scale("height=6"));
            dot.SetBinding(Button.CornerRadiusProperty, Scale("height=3"));
            dot.SetBinding(Button.BorderWidthProperty, Scale("height=.3"));
            dot.Triggers.Add(CreateTrigger(typeof(Button), "progress_tab", position, VisualElement.BackgroundColorProperty, Constants.THEME_TEXTCOLOR));
            container.Children.Add(dot);

            return container;
        }

        /// <summary>
        /// One wallet tab in row 6. tab is both the CommandParameter sent to ChangeWalletTab and
        /// the wallet_tab value that turns its text to the theme color. Active uses "0" and Claimed
        /// "1", and the two must stay equal or the highlight will not follow the tap.
        /// </summary>
        private static Button CreateWalletTab(string text, int column, string tab)
        {
            var button = new Button
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Transparent,
                Text = text,
                FontFamily = Constants.OPENSANS_REGULAR,
                TextColor = Constants.WALLETTAB_INACTIVE_COLOR,
                IsVisible = true,
                CommandParameter = tab
            };
            Grid.SetRow(button, 6);
            Grid.SetColumn(button, column);
            button.SetBinding(Button.FontSizeProperty, Scale("fontSize=13"));
            button.SetBinding(View.MarginProperty, Scale("thickness=0,0,0,0"));
            button.SetBinding(Button.CommandProperty, new Binding("ChangeWalletTab"));
            button.Triggers.Add(CreateTrigger(typeof(Button), "wallet_tab", tab, Button.TextColorProperty, Constants.THEME_TEXTCOLOR));
            return button;
        }

        /// <summary>
        /// Transparent until its tab's wallet_tab value is active; it then fills the thin row 7
        /// cell beneath that tab.
        /// </summary>
        private static BoxView CreateTabUnderline(int column, string tab)
        {
            var underline = new BoxView { BackgroundColor = Color.Transparent };
            Grid.SetRow(underline, 7);
            Grid.SetColumn(underline, column);
            underline.Triggers.Add(CreateTrigger(typeof(BoxView), "wallet_tab", tab, VisualElement.BackgroundColorProperty, Constants.THEME_TEXTCOLOR));
            return underline;
        }

        /// <summary>
        /// Status text for the list area: row 8 across both columns, the cell the list also uses.
        /// Height is scaled from 76.3, and the colors are fixed rather than taken from Constants.
        /// </summary>
        private static Label CreateListNotice(string text)
        {
            var notice = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = text,
                FontFamily = Constants.OPENSANS_REGULAR,
                TextColor = Color.FromHex("#2F353B"),
                BackgroundColor = Color.FromHex("#CCCCCC")
            };
            Grid.SetRow(notice, 8);
            Grid.SetColumn(notice, 0);
            Grid.SetColumnSpan(notice, 2);
            notice.SetBinding(Label.FontSizeProperty, Scale("fontSize=12"));
            notice.SetBinding(VisualElement.HeightRequestProperty, Scale("height=76.3"));
            return notice;
        }

        /// <summary>
        /// A MultiTrigger with one BindingCondition: while the value at path equals value, property
        /// takes setterValue. Like any Xamarin trigger, the setter is undone when the condition
        /// stops holding.
        /// </summary>
        private static MultiTrigger CreateTrigger(Type targetType, string path, string value, BindableProperty property, object setterValue)
        {
            var trigger = new MultiTrigger(targetType);
            trigger.Conditions.Add(new BindingCondition { Binding = new Binding(path), Value = value });
            trigger.Setters.Add(new Setter { Property = property, Value = setterValue });
            return trigger;
        }

        /// <summary>
        /// The row height is bound, not fixed, so it comes from ScaleXAML; for example
        /// "height=20.7" is the parameter for the first carousel row.
        /// </summary>
        private static RowDefinition ScaledRow(string parameter)
        {
            var row = new RowDefinition();
            row.SetBinding(RowDefinition.HeightProperty, Scale(parameter));
            return row;
        }

        /// <summary>
        /// Column counterpart of ScaledRow; the width comes from ScaleXAML with the given
        /// parameter.
        /// </summary>
        private static ColumnDefinition ScaledColumn(string parameter)
        {
            var column = new ColumnDefinition();
            column.SetBinding(ColumnDefinition.WidthProperty, Scale(parameter));
            return column;
        }

        /// <summary>
        /// Path "." passes the element's own BindingContext to ScaleXAML as the value, along with
        /// parameter text such as "fontSize=12". The result is recomputed when that context
        /// changes.
        /// </summary>
        private static Binding Scale(string parameter)
        {
            return new Binding(".", converter: new ScaleXAML(), converterParameter: parameter);
        }

        /// <summary>
        /// Template for the list header: a transparent BoxView filling the scaled 15-unit header
        /// height.
        /// </summary>
        DataTemplate CreateTransparentTemplate()
        {
            return new DataTemplate(() => new BoxView()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Transparent
            });
        }

        /// <summary>
        /// One voucher cell. Its BindingContext is a voucher item, so "code", "rate" and
        /// "received_date" are item fields. Columns are 13.5 and 11 gutters on each side around
        /// three equal star columns for Ticket, Amount and Received. The background image spans
        /// columns 1–5 and all three rows behind everything.
        /// </summary>
        private Grid CreateVoucherItem()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // In a cell the scaled bindings pass the voucher item, not the view model, to
            // ScaleXAML.
            grid.SetBinding(View.MarginProperty, ScaledBinding("thickness=0,6,0,0"));

            grid.RowDefinitions.Add(ScaledRow("height=47"));
            grid.RowDefinitions.Add(ScaledRow("height=20"));
            grid.RowDefinitions.Add(ScaledRow("height=22"));

            grid.ColumnDefinitions.Add(ScaledColumn("width=13.5"));
            grid.ColumnDefinitions.Add(ScaledColumn("width=11"));
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(ScaledColumn("width=11"));
            grid.ColumnDefinitions.Add(ScaledColumn("width=13.5"));

            var background = new Image
            {
                Source = "VoucherBackgroundImage",
                Aspect = Aspect.Fill,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(background, 0);
            Grid.SetRowSpan(background, 3);
            Grid.SetColumn(background, 1);
            Grid.SetColumnSpan(background, 5);
            background.SetBinding(VisualElement.WidthRequestProperty, ScaledBinding("width=293"));
            background.SetBinding(VisualElement.HeightRequestProperty, ScaledBinding("height=89"));
            // On the Claimed tab the background switches to the claimed image; the trigger
            // restores the default on other tabs.
            background.Triggers.Add(ClaimedTrigger(typeof(Image), Image.SourceProperty, ImageSource.FromFile("VoucherBackgroundImageClaimed")));
            grid.Children.Add(background);

            var separator = new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Constants.WALLET_TITLE_TEXTCOLOR
            };
            Grid.SetRow(separator, 0);
            Grid.SetColumn(separator, 2);
            Grid.SetColumnSpan(separator, 3);
            // A scaled 0.5-high line at the bottom of row 0 across the three middle columns
            // divides the code from the labels.
            separator.SetBinding(VisualElement.HeightRequestProperty, ScaledBinding("height=0.5"));
            grid.Children.Add(separator);

            var mask = new Image
            {
                Source = "MaskIcon",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(mask, 0);
            Grid.SetColumn(mask, 2);
            mask.SetBinding(VisualElement.WidthRequestProperty, ScaledBinding("width=50"));
            mask.SetBinding(VisualElement.HeightRequestProperty, ScaledBinding("height=32"));
            // Same tab rule as the background: the mask icon swaps to its claimed version while
            // wallet_tab is "1".
            mask.Triggers.Add(ClaimedTrigger(typeof(Image), Image.SourceProperty, ImageSource.FromFile("MaskIconClaimed")));
            grid.Children.Add(mask);

            var code = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = Constants.OPENSANS_REGULAR,
                TextColor = Constants.WALLET_TITLE_TEXTCOLOR
            };
            Grid.SetRow(code, 0);
            Grid.SetColumn(code, 2);
            Grid.SetColumnSpan(code, 3);
            // The code label shares row 0 with the mask image, spanning three columns so the text
            // is centered over it.
            code.SetBinding(Label.TextProperty, "code");
            code.SetBinding(Label.FontSizeProperty, ScaledBinding("fontSize=30"));
            grid.Children.Add(code);

            grid.Children.Add(CreateLabel("Ticket", "HeaderLabel", 1, 2));
            grid.Children.Add(CreateLabel("Amount", "HeaderLabel", 1, 3));
            grid.Children.Add(CreateLabel("Received", "HeaderLabel", 1, 4));

            var ticketType = CreateLabel("Free Ride", "ValueLabel", 2, 2);
            // Shows "Free Ride" normally and "Claimed" while the page's tab is the Claimed one.
            ticketType.Triggers.Add(ClaimedTrigger(typeof(Label), Label.TextProperty, "Claimed"));
            grid.Children.Add(ticketType);

            var amount = CreateLabel(null, "ValueLabel", 2, 3);
            amount.SetBinding(Label.TextProperty, "rate");
            grid.Children.Add(amount);

            var received = CreateLabel(null, "ValueLabel", 2, 4);
            // The format renders received_date as two-digit month, day and year separated by
            // slashes.
            received.SetBinding(Label.TextProperty, new Binding("received_date", stringFormat: "{0:MM/dd/yy}"));
            grid.Children.Add(received);

            return grid;
        }

        /// <summary>
        /// Builds the same binding as Scale and is used by the cell code.
        /// </summary>
        private static Binding ScaledBinding(string parameter)
        {
            return new Binding(".", converter: new ScaleXAML(), converterParameter: parameter);
        }

        /// <summary>
        /// The cell's own BindingContext is the voucher, so the condition uses the page as source
        /// and reads BindingContext.wallet_tab through it. Value "1" is the Claimed tab, as passed
        /// by CreateWalletTab.
        /// </summary>
        private MultiTrigger ClaimedTrigger(Type targetType, BindableProperty property, object value)
        {
            var trigger = new MultiTrigger(targetType);
            trigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("BindingContext.wallet_tab", source: this),
                Value = "1"
            });
            trigger.Setters.Add(new Setter { Property = property, Value = value });
            return trigger;
        }

        /// <summary>
        /// Places a label at row and column and applies a named style. A null text leaves Text
        /// unset so the caller can bind it instead.
        /// </summary>
        private Label CreateLabel(string text, string styleKey, int row, int column)
        {
            var label = new Label();
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            if (text != null)
                label.Text = text;
            label.Style = FindStyle(styleKey);
            return label;
        }

        /// <summary>
        /// Checks the page's Resources first, where HeaderLabel and ValueLabel live, then the
        /// application's. A key missing from both makes the application indexer throw, and a
        /// non-Style resource fails the cast.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return (Style)value;
            return (Style)Application.Current.Resources[key];
        }

        /// <summary>
        /// The voucher list's header: the see-through placeholder.
        /// </summary>
        class VoucherHeaderTemplate
        {
            /// <summary>
            /// The page whose CreateTransparentTemplate supplies the header; set before the list
            /// asks for a header.
            /// </summary>
            public WalletPage root;
            public object[] parentValues;

            /// <summary>
            /// Builds a new template and realizes it at once, so each call returns a fresh BoxView.
            /// </summary>
            public object LoadDataTemplate()
            {
                return root.CreateTransparentTemplate().CreateContent();
            }
        }

        /// <summary>
        /// The voucher list's row: one voucher cell.
        /// </summary>
        class VoucherItemTemplate
        {
            /// <summary>
            /// The page whose CreateVoucherItem builds each cell; the cell needs the page's styles
            /// and uses the page as its trigger source.
            /// </summary>
            public WalletPage root;
            public object[] parentValues;

            /// <summary>
            /// Returns a new Grid on every call, so each cell the list creates gets its own views.
            /// </summary>
            public object LoadDataTemplate()
            {
                return root.CreateVoucherItem();
            }
        }
    }
}
