/*
 * Builds the profile screen in code: scaled styles, then a grid of photo, name, email, phone and
 * address fields that unlock, and a button that becomes SUBMIT, when is_editable is true.
 */
using DorriFen.Driver.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorriFen.Driver.Behaviors;
using Xamarin.Forms.Internals;
using FFImageLoading.Forms;

namespace DorriFen.Driver.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : MainNavigationPage
    {
        ProfilePage mainPage;
        /// <summary>
        /// Created before the name entry so that entry's NextEntry can point at it.
        /// </summary>
        CustomEntry phoneEntry;

        public ProfilePage()
        {
            InitializeComponent();
        }

        void InitializeComponent()
        {
            NameScope namescope = new NameScope();
            NameScope.SetNameScope(this, namescope);

            ((INameScope)namescope).RegisterName("mainPage", this);
            if (StyleId == null)
                StyleId = "mainPage";

            var entry2 = new CustomEntry();
            ((INameScope)namescope).RegisterName("phoneEntry", entry2);
            if (entry2.StyleId == null)
                entry2.StyleId = "phoneEntry";
            mainPage = this;
            phoneEntry = entry2;
            var __resources = new ResourceDictionary();
            Resources = __resources;
            var style = new Style(typeof(Label))
            {
                Setters = { new Setter { Property = Grid.ColumnProperty, Value = 2 } },
            };
            style.Setters.Add(new Setter
            {
                Property = Label.FontSizeProperty,
                Value = (new Binding(".", converter: (IValueConverter)
                                     Application.Current.Resources["scale"], converterParameter: "fontSize=12.7"))
            });
            style.Setters.Add(new Setter
            {
                Property = View.MarginProperty,
                Value = (new Binding(".", converter: (IValueConverter)
                                     Application.Current.Resources["scale"], converterParameter: "thickness=2.7,0,2.7,0"))
            });
            style.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Constants.CHANGEPASSORD_DESCRIPTION_TEXTCOLOR });
            style.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = Constants.OPENSANS_REGULAR });
            style.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            style.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            style.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Fill });
            style.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Fill });
            style.Setters.Add(new Setter { Property = View.BackgroundColorProperty, Value = Color.Transparent });
            __resources.Add("ProfileInputLabel", style);
            var style1 = new Style(typeof(CustomEntry))
            {
                Setters = { new Setter { Property = Grid.ColumnProperty, Value = 2 } },
            };
            style1.Setters.Add(new Setter
            {
                Property = Entry.FontSizeProperty,
                Value = (new Binding(".", converter: (IValueConverter)
                                     Application.Current.Resources["scale"], converterParameter: "fontSize=15.3"))
            });
            style1.Setters.Add(new Setter
            {
                Property = View.MarginProperty,
                Value = (new Binding(".", converter: (IValueConverter)
                                     Application.Current.Resources["scale"], converterParameter: "thickness=2.7,0,2.7,0"))
            });
            style1.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = Constants.PROFIlE_TEXTCOLOR });
            style1.Setters.Add(new Setter { Property = Entry.PlaceholderColorProperty, Value = Constants.PROFIlE_TEXTCOLOR });
            style1.Setters.Add(new Setter { Property = Entry.FontFamilyProperty, Value = Constants.OPENSANS_REGULAR });
            style1.Setters.Add(new Setter { Property = Entry.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            style1.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Fill });
            style1.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Fill });
            style1.Setters.Add(new Setter { Property = View.BackgroundColorProperty, Value = Color.Transparent });
            style1.Setters.Add(new Setter { Property = Entry.ReturnTypeProperty, Value = ReturnType.Next });
            __resources.Add("ProfileInputEntry", style1);
            var style2 = new Style(typeof(Label))
            {
                Setters = { new Setter { Property = Grid.ColumnProperty, Value = 2 } },
            };
            style2.Setters.Add(new Setter
            {
                Property = Label.FontSizeProperty,
                Value = (new Binding(".", converter: (IValueConverter)
                                     Application.Current.Resources["scale"], converterParameter: "fontSize=15.3"))
            });
            style2.Setters.Add(new Setter
            {
                Property = View.MarginProperty,
                Value = (new Binding(".", converter: (IValueConverter)
                                     Application.Current.Resources["scale"], converterParameter: "thickness=2.7,0,2.7,0"))
            });
            style2.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Constants.PROFIlE_TEXTCOLOR });
            style2.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = Constants.OPENSANS_REGULAR });
            style2.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            style2.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Fill });
            style2.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Fill });
            style2.Setters.Add(new Setter { Property = View.BackgroundColorProperty, Value = Color.Transparent });
            __resources.Add("ProfileInputEntryLabel", style2);
            var style3 = new Style(typeof(Image))
            {
                Setters = { new Setter { Property = Grid.ColumnProperty, Value = 1 } },
            };
            style3.Setters.Add(new Setter { Property = Grid.RowSpanProperty, Value = 2 });
            style3.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            style3.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            style3.Setters.Add(new Setter { Property = Image.AspectProperty, Value = Aspect.Fill });
            style3.Setters.Add(new Setter { Property = View.BackgroundColorProperty, Value = Color.Transparent });
            __resources.Add("ProfileInputImage", style3);
            SetBinding(MainNavigationPage.PageTitleProperty, new Binding("title"));
            SetValue(MainNavigationPage.NavBackgroundColorProperty, Constants.NAVIGATION_BGCOLOR);
            SetBinding(MainNavigationPage.LeftIconProperty, new Binding("left_icon"));
            SetBinding(MainNavigationPage.LeftButtonCommandProperty, new Binding("BurgerCommand"));
            SetBinding(MainNavigationPage.RightIconProperty, new Binding("right_icon"));
            SetBinding(MainNavigationPage.RightButtonCommandProperty, new Binding("EditCommand"));
            SetBinding(MainNavigationPage.RightButtonWidthProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "width=35.3"));
            SetValue(MainNavigationPage.RightButtonColorProperty, Color.Transparent);
            ControlTemplate = (ControlTemplate)Application.Current.Resources["ProfilePageNav"];
            SetBinding(MainNavigationPage.TitleFontSizeProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "fontSize=19"));
            SetValue(MainNavigationPage.TitleFontColorProperty, Color.White);
            SetBinding(MainNavigationPage.IsLoadingProperty, new Binding("IsLoading"));

            Resources = __resources;
            var grid = new Grid();
            grid.SetValue(Grid.RowSpacingProperty, 0d);
            grid.SetValue(Grid.ColumnSpacingProperty, 0d);
            var __rowDefinition8 = new RowDefinition();
            __rowDefinition8.SetBinding(RowDefinition.HeightProperty, (new Binding(".", converter: (IValueConverter)
                                                                                   Application.Current.Resources["scale"], converterParameter: "height=22.7")));
            grid.RowDefinitions.Add(__rowDefinition8);
            var __rowDefinition9 = new RowDefinition();
            __rowDefinition9.SetBinding(RowDefinition.HeightProperty, (new Binding(".", converter: (IValueConverter)
                                                                                   Application.Current.Resources["scale"], converterParameter: "height=93.3")));
            grid.RowDefinitions.Add(__rowDefinition9);
            var __rowDefinition10 = new RowDefinition();
            __rowDefinition10.SetBinding(RowDefinition.HeightProperty, (new Binding(".", converter: (IValueConverter)
                                                                                    Application.Current.Resources["scale"], converterParameter: "height=24.7")));
            grid.RowDefinitions.Add(__rowDefinition10);
            var __rowDefinition11 = new RowDefinition();
            __rowDefinition11.SetBinding(RowDefinition.HeightProperty, (new Binding(".", converter: (IValueConverter)
                                                                                   Application.Current.Resources["scale"], converterParameter: "height=18")));
            grid.RowDefinitions.Add(__rowDefinition11);
            var __rowDefinition12 = new RowDefinition();
            __rowDefinition12.SetBinding(RowDefinition.HeightProperty, (new Binding(".", converter: (IValueConverter)
                                                                                    Application.Current.Resources["scale"], converterParameter: "height=25.7")));
            grid.RowDefinitions.Add(__rowDefinition12);
            var __rowDefinition13 = new RowDefinition();
            __rowDefinition13.SetBinding(RowDefinition.HeightProperty, (new Binding(".", converter: (IValueConverter)
                                                                                   Application.Current.Resources["scale"], converterParameter: "height=14")));
            grid.RowDefinitions.Add(__rowDefinition13);
            var __rowDefinition14 = new RowDefinition();
            __rowDefinition14.SetBinding(RowDefinition.HeightProperty, (new Binding(".", converter: (IValueConverter)
                                                                                    Application.Current.Resources["scale"], converterParameter: "height=18")));
            grid.RowDefinitions.Add(__rowDefinition14);
            var __rowDefinition15 = new RowDefinition();
            __rowDefinition15.SetBinding(RowDefinition.HeightProperty, (new Binding(".", converter: (IValueConverter)
                                                                                   Application.Current.Resources["scale"], converterParameter: "height=25")));
            grid.RowDefinitions.Add(__rowDefinition15);
            var __rowDefinition16 = new RowDefinition();
            __rowDefinition16.SetBinding(RowDefinition.HeightProperty, (new Binding(".", converter: (IValueConverter)
                                                                                   Application.Current.Resources["scale"], converterParameter: "height=16.3")));
            grid.RowDefinitions.Add(__rowDefinition16);
            var __rowDefinition17 = new RowDefinition();
            __rowDefinition17.SetBinding(RowDefinition.HeightProperty, (new Binding(".", converter: (IValueConverter)
                                                                                   Application.Current.Resources["scale"], converterParameter: "height=24.3")));
            grid.RowDefinitions.Add(__rowDefinition17);
            var __rowDefinition18 = new RowDefinition();
            __rowDefinition18.SetBinding(RowDefinition.HeightProperty, (new Binding(".", converter: (IValueConverter)
                                                                                   Application.Current.Resources["scale"], converterParameter: "height=20")));
            grid.RowDefinitions.Add(__rowDefinition18);
            var __rowDefinition19 = new RowDefinition();
            __rowDefinition19.SetBinding(RowDefinition.HeightProperty, (new Binding(".", converter: (IValueConverter)
                                                                                   Application.Current.Resources["scale"], converterParameter: "height=16.3")));
            grid.RowDefinitions.Add(__rowDefinition19);
            var __rowDefinition21 = new RowDefinition();
            __rowDefinition21.SetBinding(RowDefinition.HeightProperty, (new Binding(".", converter: (IValueConverter)
                                                                                   Application.Current.Resources["scale"], converterParameter: "height=24.3")));
            grid.RowDefinitions.Add(__rowDefinition21);
            var __rowDefinition20 = new RowDefinition();
            __rowDefinition20.SetBinding(RowDefinition.HeightProperty, (new Binding(".", converter: (IValueConverter)
                                                                                   Application.Current.Resources["scale"], converterParameter: "height=20")));
            grid.RowDefinitions.Add(__rowDefinition20);
            grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            var __columnDefinition2 = new ColumnDefinition();
            __columnDefinition2.SetBinding(ColumnDefinition.WidthProperty, (new Binding(".", converter: (IValueConverter)
                                                                                        Application.Current.Resources["scale"], converterParameter: "width=8.3")));
            grid.ColumnDefinitions.Add(__columnDefinition2);
            var __columnDefinition3 = new ColumnDefinition();
            __columnDefinition3.SetBinding(ColumnDefinition.WidthProperty, (new Binding(".", converter: (IValueConverter)
                                                                                        Application.Current.Resources["scale"], converterParameter: "width=52.3")));
            grid.ColumnDefinitions.Add(__columnDefinition3);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            var __columnDefinition4 = new ColumnDefinition();
            __columnDefinition4.SetBinding(ColumnDefinition.WidthProperty, (new Binding(".", converter: (IValueConverter)
                                                                                        Application.Current.Resources["scale"], converterParameter: "width=60.7")));
            grid.ColumnDefinitions.Add(__columnDefinition4);
            var circleImage = new CircleImage();
            circleImage.SetValue(Grid.RowProperty, 1);
            circleImage.SetValue(Grid.ColumnProperty, 2);
            circleImage.SetBinding(CachedImage.SourceProperty, new Binding("user.image"));
            circleImage.SetValue(CachedImage.LoadingPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("UserImage"));
            circleImage.SetValue(CachedImage.ErrorPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("UserImage"));
            circleImage.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            circleImage.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            circleImage.SetBinding(VisualElement.WidthRequestProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "width=93.3"));
            circleImage.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
            circleImage.SetBinding(VisualElement.HeightRequestProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "height=93.3"));
            circleImage.SetBinding(View.MarginProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "thickness=0,-2,0,-2"));
            grid.Children.Add(circleImage);
            var imageButton = new ImageButton();
            imageButton.SetValue(Grid.RowProperty, 1);
            imageButton.SetValue(Grid.ColumnProperty, 2);
            imageButton.SetValue(ImageButton.SourceProperty, new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("UploadPhotoIcon"));
            imageButton.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            imageButton.SetValue(View.VerticalOptionsProperty, LayoutOptions.End);
            imageButton.SetBinding(VisualElement.WidthRequestProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "width=30.7"));
            imageButton.SetBinding(VisualElement.HeightRequestProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "height=30.7"));
            imageButton.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
            imageButton.SetBinding(View.MarginProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "thickness=0,0,-46.65,-1"));
            imageButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("is_editable"));
            imageButton.SetBinding(ImageButton.CommandProperty, new Binding("ChangePhotoCommand"));
            grid.Children.Add(imageButton);
            var cachedImage = new FFImage();
            cachedImage.SetValue(Grid.RowProperty, 3);
            cachedImage.SetValue(Grid.ColumnProperty, 1);
            cachedImage.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("SMProfile"));
            cachedImage.Style = (Style)Resources["ProfileInputImage"];
            cachedImage.SetBinding(VisualElement.WidthRequestProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "width=19"));
            cachedImage.SetValue(FFImage.TintProperty, Constants.PROFIlE_TEXTCOLOR);
            cachedImage.SetBinding(VisualElement.HeightRequestProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "width=19"));
            grid.Children.Add(cachedImage);
            var label = new Label();
            label.SetValue(Grid.RowProperty, 3);
            label.SetValue(Label.TextProperty, "NAME");
            label.Style = (Style)Resources["ProfileInputLabel"];
            grid.Children.Add(label);
            var entry = new CustomEntry();
            entry.SetValue(Grid.RowProperty, 4);
            entry.SetBinding(Entry.TextProperty, new Binding("user.name"));
            entry.Style = (Style)Resources["ProfileInputEntry"];
            entry.SetValue(InputView.KeyboardProperty, new KeyboardTypeConverter().ConvertFromInvariantString("Text"));
            entry.NextEntry = phoneEntry;
            entry.SetValue(VisualElement.InputTransparentProperty, true);
            entry.Triggers.Add(new DataTrigger(typeof(CustomEntry))
            {
                Value = "true",
                Binding = (new Binding("is_editable")),
                Setters =
                {
                    new Setter { Property = VisualElement.InputTransparentProperty, Value = false },
                }
            });
            entry.Behaviors.Add(new SpecialCharacterBehavior());
            var invokeCommandAction = new global::Behaviors.InvokeCommandAction();
            invokeCommandAction.SetBinding(global::Behaviors.InvokeCommandAction.CommandProperty, new Binding("PhoneNumberTextChanged"));
            entry.Behaviors.Add(new global::Behaviors.EventHandlerBehavior
            {
                EventName = "TextChanged",
                Actions = { invokeCommandAction }
            });
            grid.Children.Add(entry);
            var gradientView = new GradientView();
            gradientView.SetValue(Grid.RowProperty, 4);
            gradientView.SetValue(Grid.ColumnProperty, 2);
            gradientView.SetValue(View.VerticalOptionsProperty, LayoutOptions.End);
            gradientView.Style = (Style)Application.Current.Resources["InputSeparator"];
            gradientView.SetBinding(VisualElement.WidthRequestProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "width=199.3"));
            gradientView.SetBinding(VisualElement.IsVisibleProperty, new Binding("is_editable"));
            grid.Children.Add(gradientView);
            var image = new Image();
            image.SetValue(Grid.RowProperty, 6);
            image.SetValue(Grid.RowSpanProperty, 2);
            image.SetValue(Grid.ColumnProperty, 1);
            image.SetValue(Image.SourceProperty, new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("EmailIcon"));
            image.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            image.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            image.SetValue(Image.AspectProperty, Aspect.Fill);
            image.SetBinding(VisualElement.WidthRequestProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "width=18.7"));
            image.SetBinding(VisualElement.HeightRequestProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "width=14.3"));
            grid.Children.Add(image);
            var label1 = new Label();
            label1.SetValue(Grid.RowProperty, 6);
            label1.SetValue(Label.TextProperty, "EMAIL");
            label1.Style = (Style)Resources["ProfileInputLabel"];
            grid.Children.Add(label1);
            var entry1 = new CustomEntry();
            entry1.SetValue(Grid.RowProperty, 7);
            entry1.SetBinding(Entry.TextProperty, new Binding("user.email"));
            entry1.Style = (Style)Resources["ProfileInputEntry"];
            entry1.SetValue(Entry.PlaceholderProperty, "");
            entry1.SetValue(InputView.KeyboardProperty, new KeyboardTypeConverter().ConvertFromInvariantString("Email"));
            entry1.SetValue(VisualElement.InputTransparentProperty, true);

            grid.Children.Add(entry1);
            var image1 = new Image();
            image1.SetValue(Grid.RowProperty, 9);
            image1.SetValue(Grid.ColumnProperty, 1);
            image1.SetValue(Image.SourceProperty, new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("PhoneIcon"));
            image1.Style = (Style)Resources["ProfileInputImage"];
            image1.SetBinding(VisualElement.WidthRequestProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "width=15.3"));
            image1.SetBinding(VisualElement.HeightRequestProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "width=25"));
            grid.Children.Add(image1);
            var label2 = new Label();
            label2.SetValue(Grid.RowProperty, 9);
            label2.SetValue(Label.TextProperty, "PHONE");
            label2.Style = (Style)Resources["ProfileInputLabel"];
            grid.Children.Add(label2);
            entry2.SetValue(Grid.RowProperty, 10);
            entry2.SetBinding(Entry.TextProperty, new Binding("user.phone_number"));
            entry2.SetValue(Entry.PlaceholderProperty, "");
            entry2.Style = (Style)Resources["ProfileInputEntry"];
            entry2.SetValue(InputView.KeyboardProperty, new KeyboardTypeConverter().ConvertFromInvariantString("Numeric"));
            entry2.SetValue(VisualElement.InputTransparentProperty, true);
            entry2.Triggers.Add(new DataTrigger(typeof(CustomEntry))
            {
                Value = "true",
                Binding = (new Binding("is_editable")),
                Setters =
                {
                    new Setter { Property = VisualElement.InputTransparentProperty, Value = false },
                }
            });
            var invokeCommandAction1 = new global::Behaviors.InvokeCommandAction();
            invokeCommandAction1.SetBinding(global::Behaviors.InvokeCommandAction.CommandProperty, new Binding("PhoneNumberTextChanged"));
            entry2.Behaviors.Add(new global::Behaviors.EventHandlerBehavior
            {
                EventName = "TextChanged",
                Actions = { invokeCommandAction1 }
            });
            entry2.Behaviors.Add(new PhoneNumberBehavior());
            grid.Children.Add(entry2);
            var gradientView1 = new GradientView();
            gradientView1.SetValue(Grid.RowProperty, 10);
            gradientView1.SetValue(Grid.ColumnProperty, 2);
            gradientView1.SetValue(View.VerticalOptionsProperty, LayoutOptions.End);
            gradientView1.Style = (Style)Application.Current.Resources["InputSeparator"];
            gradientView1.SetBinding(VisualElement.WidthRequestProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "width=199.3"));
            gradientView1.SetBinding(VisualElement.IsVisibleProperty, new Binding("is_editable"));
            grid.Children.Add(gradientView1);
            var image2 = new Image();
            image2.SetValue(Grid.RowProperty, 12);
            image2.SetValue(Grid.ColumnProperty, 1);
            image2.SetValue(Image.SourceProperty, new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("AddressIcon"));
            image2.Style = (Style)Resources["ProfileInputImage"];
            image2.SetBinding(VisualElement.WidthRequestProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "width=16.3"));
            image2.SetBinding(VisualElement.HeightRequestProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "width=21"));
            grid.Children.Add(image2);
            var label3 = new Label();
            label3.SetValue(Grid.RowProperty, 12);
            label3.SetValue(Label.TextProperty, "ADDRESS");
            label3.Style = (Style)Resources["ProfileInputLabel"];
            grid.Children.Add(label3);
            var label4 = new Label();
            label4.SetValue(Grid.RowProperty, 13);
            label4.SetBinding(Label.TextProperty, new Binding("user.address"));
            label4.Style = (Style)Resources["ProfileInputEntryLabel"];
            label4.SetValue(Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
            label4.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Fill);
            label4.SetValue(View.VerticalOptionsProperty, LayoutOptions.Fill);
            label4.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
            label4.SetValue(VisualElement.InputTransparentProperty, true);
            label4.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Value = "true",
                Binding = (new Binding("is_editable")),
                Setters =
                {
                            new Setter { Property = VisualElement.InputTransparentProperty, Value = false },
                }
            });
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new
                                            Binding("GetAddressCommand"));
            label4.GestureRecognizers.Add(tapGestureRecognizer);
            grid.Children.Add(label4);
            var gradientView2 = new GradientView();
            gradientView2.SetValue(Grid.RowProperty, 13);
            gradientView2.SetValue(Grid.ColumnProperty, 2);
            gradientView2.SetValue(View.VerticalOptionsProperty, LayoutOptions.End);
            gradientView2.Style = (Style)Application.Current.Resources["InputSeparator"];
            gradientView2.SetBinding(VisualElement.WidthRequestProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "width=199.3"));
            gradientView2.SetBinding(VisualElement.IsVisibleProperty, new Binding("is_editable"));
            grid.Children.Add(gradientView2);
            var button = new Button();
            button.SetValue(Grid.RowProperty, 14);
            button.SetValue(Grid.ColumnSpanProperty, 4);
            button.SetValue(Button.TextProperty, "CHANGE PASSWORD");
            button.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Fill);
            button.SetValue(View.VerticalOptionsProperty, LayoutOptions.End);
            button.SetValue(VisualElement.BackgroundColorProperty, Constants.THEME_COLOR);
            button.SetBinding(Button.FontSizeProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "fontSize=15"));
            button.SetValue(Button.FontFamilyProperty, Constants.OPENSANS_REGULAR);
            button.SetValue(Button.TextColorProperty, Color.White);
            button.SetBinding(View.MarginProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "thickness=7.7,0,7.7,20.3"));
            button.SetBinding(Button.CornerRadiusProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "height=23"));
            button.SetValue(VisualElement.WidthRequestProperty, -1.0);
            button.SetBinding(VisualElement.HeightRequestProperty, new Binding(".", converter: new ScaleXAML(), converterParameter: "height=46"));
            button.SetBinding(Button.CommandProperty, new Binding("ChangePasswordCommand"));
            button.Triggers.Add(new DataTrigger(typeof(Button))
            {
                Value = "true",
                Binding = (new Binding("is_editable")),
                Setters =
                {
                    new Setter { Property = Button.TextProperty, Value = "SUBMIT" },
                }
            });
            button.Triggers.Add(new MultiTrigger(typeof(Button))
            {
                Conditions =
                {
                    new BindingCondition { Binding = (new Binding("is_editable")), Value = "true" },
                    new BindingCondition { Binding = (new Binding("IsPhoneNumberError")), Value = "true" },
                },
                Setters =
                {
                    new Setter { Property = VisualElement.InputTransparentProperty, Value = true },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Constants.SUBMIT_GRAY },
                }
            });
            grid.Children.Add(button);
            Content = grid;
        }
    }
}
