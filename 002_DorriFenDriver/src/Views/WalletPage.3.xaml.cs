using System;
using System.Net.Http;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.SfListView.XForms;

using DorriFen.Driver.Models;


namespace DorriFen.Driver.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WalletPage : MainNavigationPage
    {
        /// <summary>
        /// Builds one voucher cell: three rows (ticket, header, value) across seven columns, where
        /// the two fixed outer pairs frame three equal star columns used for ticket, amount and
        /// received.
        /// </summary>
        private Grid CreateVoucherItem()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };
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

            // Spans columns 1 to 5 and all three rows, leaving the outer 13.5 columns as side
            // margins.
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
            // Swaps to the claimed artwork only while the claimed tab is selected.
            background.Triggers.Add(ClaimedTrigger(typeof(Image), Image.SourceProperty, ImageSource.FromFile("VoucherBackgroundImageClaimed")));
            grid.Children.Add(background);

            var separator = new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Constants.WALLET_TITLE_TEXTCOLOR
            };
            // Column 2 with span 3 covers the three star columns, sitting at the bottom of the
            // code row.
            Grid.SetRow(separator, 0);
            Grid.SetColumn(separator, 2);
            Grid.SetColumnSpan(separator, 3);
            separator.SetBinding(VisualElement.HeightRequestProperty, ScaledBinding("height=0.5"));
            grid.Children.Add(separator);

            var mask = new Image
            {
                Source = "MaskIcon",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The mask sits in column 2 only, beneath the code label added after it, which spans
            // all three star columns.
            Grid.SetRow(mask, 0);
            Grid.SetColumn(mask, 2);
            mask.SetBinding(VisualElement.WidthRequestProperty, ScaledBinding("width=50"));
            mask.SetBinding(VisualElement.HeightRequestProperty, ScaledBinding("height=32"));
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
            code.SetBinding(Label.TextProperty, "code");
            code.SetBinding(Label.FontSizeProperty, ScaledBinding("fontSize=30"));
            grid.Children.Add(code);

            grid.Children.Add(CreateLabel("Ticket", "HeaderLabel", 1, 2));
            grid.Children.Add(CreateLabel("Amount", "HeaderLabel", 1, 3));
            grid.Children.Add(CreateLabel("Received", "HeaderLabel", 1, 4));

            var ticketType = CreateLabel("Free Ride", "ValueLabel", 2, 2);
            // The fixed "Free Ride" text is replaced by "Claimed" on the claimed tab.
            ticketType.Triggers.Add(ClaimedTrigger(typeof(Label), Label.TextProperty, "Claimed"));
            grid.Children.Add(ticketType);

            var amount = CreateLabel(null, "ValueLabel", 2, 3);
            amount.SetBinding(Label.TextProperty, "rate");
            grid.Children.Add(amount);

            var received = CreateLabel(null, "ValueLabel", 2, 4);
            // Dates show as month/day/two-digit year, for example 03/07/24.
            received.SetBinding(Label.TextProperty, new Binding("received_date", stringFormat: "{0:MM/dd/yy}"));
            grid.Children.Add(received);

            return grid;
        }

        /// <summary>
        /// Binds to the item itself with path ".", so ScaleXAML gets the parameter string and
        /// produces the scaled size; the bound item value is not what sets the size.
        /// </summary>
        private static Binding ScaledBinding(string parameter)
        {
            return new Binding(".", converter: new ScaleXAML(), converterParameter: parameter);
        }

        private static RowDefinition ScaledRow(string parameter)
        {
            var row = new RowDefinition();
            row.SetBinding(RowDefinition.HeightProperty, ScaledBinding(parameter));
            return row;
        }

        private static ColumnDefinition ScaledColumn(string parameter)
        {
            var column = new ColumnDefinition();
            column.SetBinding(ColumnDefinition.WidthProperty, ScaledBinding(parameter));
            return column;
        }

        /// <summary>
        /// The condition binds to the page's own BindingContext, not the item's, so every voucher
        /// switches together when wallet_tab changes; the Setter only applies while the value is
        /// the string "1".
        /// </summary>
        private MultiTrigger ClaimedTrigger(Type targetType, BindableProperty property, object value)
        {
            var trigger = new MultiTrigger(targetType);
            // BindingCondition compares with the bound value as is, so a wallet_tab that is not
            // the string "1" leaves the default source or text in place.
            trigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("BindingContext.wallet_tab", source: this),
                Value = "1"
            });
            trigger.Setters.Add(new Setter { Property = property, Value = value });
            return trigger;
        }

        private Label CreateLabel(string text, string styleKey, int row, int column)
        {
            var label = new Label();
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            // A null text leaves Text unset so a later binding, as for amount and received, is not
            // preceded by a literal value.
            if (text != null)
                label.Text = text;
            label.Style = FindStyle(styleKey);
            return label;
        }

        /// <summary>
        /// A page-level style takes precedence; otherwise the application dictionary's indexer is
        /// used, which throws if the key is absent there too.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return (Style)value;
            return (Style)Application.Current.Resources[key];
        }
    }
}
