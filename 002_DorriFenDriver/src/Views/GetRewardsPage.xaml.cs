/*
 * Shows reward entries in a Syncfusion list whose cells are built in code, and forwards each tap
 * to the view model's ItemTappedCommand. Selecting a row moves a highlight border over it. The
 * first usable layout pass marks the page busy, starts a delayed menu slide, switches the list to
 * a one-column grid and calls AdIn. Every layout pass rebinds the list's AutoFitMode and
 * ItemsSource to the BindingContext. The back control slides the menu to 0 and calls AdOut. The
 * second constructor runs the first, then fills the view model with unpaid rewards.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DorriFen.Driver.ChangeEvents;
using DorriFen.Driver.Factories;
using DorriFen.Driver.Helpers;
using DorriFen.Driver.ViewModels;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;

namespace DorriFen.Driver.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GetRewardsPage : MainNavigationPage
    {
        public GetRewardsPage()
        {
            App.Log("Start Constructing GetRewardsPage");
            InitializeComponent();
            listView.SelectionChanged += OnSelectionChanged;
            // BindingContext is cast again on every tap, so the handler uses whatever view model
            // is current at that moment and hands it the tapped item's data.
            listView.ItemTapped += (sender, e) => ((GetRewardsPageViewModel)BindingContext).ItemTappedCommand.Execute(e.ItemData);
            // The list calls LoadDataTemplate whenever it needs a cell, so each cell gets its own
            // control tree.
            listView.ItemTemplate = new DataTemplate(LoadDataTemplate);
            SetContentPosition();
            App.Log("Finished Constructing GetRewardsPage");
        }

        /// <summary>
        /// These hold the animations started by the back control, the first layout pass and row
        /// selection; nothing in this class awaits them.
        /// </summary>
        Task slideMenuTask, adTask,animationTask;

        /// <summary>
        /// Becomes true on the first layout pass that runs setup; OnDisappearing fades the page out
        /// only after that.
        /// </summary>
        private bool isPage;
        /// <summary>
        /// Keeps the one-time setup in LayoutChildren from running again on later layout passes.
        /// </summary>
        private bool isAppear;

        public GetRewardsPage(List<UnpaidReward> parentValues) : this()
        {
            // Relies on InitializeComponent having set a GetRewardsPageViewModel as
            // BindingContext.
            var viewModel = BindingContext as GetRewardsPageViewModel;

            viewModel.IsUnpaid = true;
            viewModel.RewardsList = parentValues;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true tells Xamarin.Forms the back press is handled, so the hardware back
            // button never pops this page.
            return true;
        }

        void OnBackClicked(object sender, EventArgs e)
        {
            // The returned value is ignored.
            OnBackButtonPressed();
            IsBusy = true;
            // Neither call is awaited, so the menu slide and AdOut start together and run at the
            // same time.
            slideMenuTask = this.SlideMenu(0, true);
            adTask = this.AdOut(adTimer);
        }

        protected override async void OnDisappearing()
        { 
            // The fade is awaited inside an async void override, so the framework does not wait
            // for it to finish.
            if (isPage)
                await this.FadeTo(0, Helpers.Constants.FADE_DURATION, Easing.CubicInOut);
        }
       

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);
            if (!isAppear)
            {
                // If the page is already busy, setup is skipped for this pass. isAppear stays
                // false, so a later layout pass tries again.
                if (IsBusy)
                    return;
                else
                    IsBusy = true;
                isAppear = true;
                isPage = true;
                // StartNew with an async lambda returns a Task that completes once the inner delay
                // begins, not when the slide ends. The 300 ms delay puts the menu slide after this
                // layout pass.
                slideMenuTask = Task.Factory.StartNew(async () =>
                {
                    await Task.Delay(300);
                    this.SlideMenu(0.07);
                });
                listView.LayoutManager = new GridLayout()
                {
                    SpanCount = 1
                };
                this.AdIn(adTimer);
            }
            // These bindings are applied on every layout pass, not only the first. They read
            // "Autofit" and "ads" from whatever BindingContext is set at that time.
            listView.SetBinding(SfListView.AutoFitModeProperty, new Binding("Autofit") { Source = BindingContext, Mode = BindingMode.Default });


            listView.SetBinding(SfListView.ItemsSourceProperty, new Binding("ads") { Source = BindingContext, Mode = BindingMode.Default });
        }

        private void SetContentPosition()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();


            // Each time the page appears, imageZone is loaded again from the BindingContext's
            // "FlagUrl" value.
            LoadImageFactory.LoadFactory(imageZone, BindingContext, "FlagUrl");
        }

        void OnSelectionChanged(object sender, Syncfusion.ListView.XForms.ItemSelectionChangedEventArgs e)
        {
            try
            {
                // Only the first newly selected item is used.
                var rewardData = e.AddedItems[0] as UnpaidReward;
                lvSelectionBorder.IsVisible = true;
                // Rows sit 66 units apart and Index counts from 1; for example, Index 3 gives
                // TranslationY (3 - 1) * 66 = 132. The border height of 67 is one unit taller than
                // that spacing.
                lvSelectionBorder.TranslationY = (rewardData.Index - 1) * 66;
                lvSelectionBorder.HeightRequest = 67;
                // When the content is hidden, no animation runs and the busy flag is cleared
                // instead.
                if (Content.IsVisible)
                    animationTask = Device.InvokeOnMainThreadAsync(async () => {
                    lvSelectionBorder.TranslationX = (double)rewardData.TransalationValue;
                    // With zero duration, TranslateTo snaps the border from the stored X offset
                    // straight to X 0 at the row's Y.
                    await lvSelectionBorder.TranslateTo(0, (rewardData.Index - 1) * 66, 0);
                    // Each later selection of the same item starts its snap from 25 units further
                    // out; for example, offsets go 0, then 25, then 50.
                    rewardData.TransalationValue += 25;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Fades the border to 0.2 opacity over 500 ms.
                        lvSelectionBorder.FadeTo(0.2, 500, Easing.SpringOut);
                    });
                });
                else
                    IsBusy = false;
                
            }
            catch
            {

            }
        }

		
		//View Cell Template
		object LoadDataTemplate(){
			object scaleHelperResource;
			// Looks for "scaleHelper" in the page's resources first, then in the application's. If
			// neither has it, the bindings below run with no converter.
			if (!Resources.TryGetValue("scaleHelper", out scaleHelperResource) && Application.Current != null)
				Application.Current.Resources.TryGetValue("scaleHelper", out scaleHelperResource);
			var scaleHelper = scaleHelperResource as IValueConverter;
			// InputTransparent on the root grid also covers its children by default, so the
			// buttons inside do not take taps away from the list's ItemTapped.
			var rootGrid = new Grid{RowSpacing=0,ColumnSpacing=0,InputTransparent=true};
			// A per-cell name scope lets every cell register its own "adsDescriptionLabel" without
			// clashing with other cells.
			var nameScope = new Xamarin.Forms.Internals.NameScope(); Xamarin.Forms.Internals.NameScope.SetNameScope(rootGrid,nameScope);
			// The grid has five rows and two columns. Sizes come from base values passed through
			// the scaling markup extensions, called with no service provider.
			var row0 = new RowDefinition{ Height=(GridLength)new ScaleGridHeight{ Value=16.875 }.ProvideValue(null) }; rootGrid.RowDefinitions.Add(row0);
			var row1 = new RowDefinition{ Height=(GridLength)new ScaleGridHeight{ Value=17.0 }.ProvideValue(null) }; rootGrid.RowDefinitions.Add(row1);
			var row2 = new RowDefinition{ Height=(GridLength)new ScaleGridHeight{ Value=26.67 }.ProvideValue(null) }; rootGrid.RowDefinitions.Add(row2);
			var row3 = new RowDefinition{ Height=(GridLength)new ScaleGridHeight{ Value=33.0 }.ProvideValue(null) }; rootGrid.RowDefinitions.Add(row3);
			var row4 = new RowDefinition{ Height=(GridLength)new ScaleGridHeight{ Value=16.875 }.ProvideValue(null) }; rootGrid.RowDefinitions.Add(row4);
			var column0 = new ColumnDefinition{ Width=(GridLength)new ScaleGridWidth{ Value=136.67 }.ProvideValue(null) }; rootGrid.ColumnDefinitions.Add(column0);
			var column1 = new ColumnDefinition{ Width=(GridLength)new ScaleGridWidth{ Value=156.67 }.ProvideValue(null) }; rootGrid.ColumnDefinitions.Add(column1);
			// Thumbnails are downsampled to the scaled size of 77 by 137 before display.
			var image = new FFImage
			{
				DownsampleHeight=(double)new ScaleHeightDouble { Value=77.0 }.ProvideValue(null), DownsampleWidth=(double)new ScaleWidthDouble { Value=137.0 }.ProvideValue(null),Aspect=Aspect.AspectFit,BackgroundColor=Color.Black,VerticalOptions=LayoutOptions.FillAndExpand,HorizontalOptions=LayoutOptions.FillAndExpand
			};
			image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty,new Xamarin.Forms.Binding("thumbnail") {});
			// Children.Add takes column, then row. The thumbnail fills column 0 over rows 1 to 3.
			rootGrid.Children.Add(image,0,1);Grid.SetRowSpan(image,3);
			// A black box at 0.3 opacity covers the same cells to darken the thumbnail.
			rootGrid.Children.Add(new BoxView(){BackgroundColor=Color.Black,Opacity=0.3,VerticalOptions=Xamarin.Forms.LayoutOptions.Fill,HorizontalOptions=Xamarin.Forms.LayoutOptions.Fill},0,1);Grid.SetRowSpan(rootGrid.Children[rootGrid.Children.Count-1],3);
			// A play icon is centred over the dimmed thumbnail.
			var image1 = new Xamarin.Forms.Image{ Source="PlayWhite",VerticalOptions=Xamarin.Forms.LayoutOptions.Center,HorizontalOptions=Xamarin.Forms.LayoutOptions.Center,Aspect=Aspect.AspectFit}; 
			image1.SetBinding(Xamarin.Forms.VisualElement.WidthRequestProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"width=20") {  });
			image1.SetBinding(Xamarin.Forms.VisualElement.HeightRequestProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"height=23") {  });rootGrid.Children.Add(image1,0,1);Grid.SetRowSpan(image1,3);
			// A duration badge is placed at the bottom-right of the thumbnail area, in column 0,
			// row 3.
			var button = new Xamarin.Forms.Button{   TextColor=Color.Black,CornerRadius=3,BackgroundColor=Color.White,VerticalOptions=Xamarin.Forms.LayoutOptions.End,HorizontalOptions=Xamarin.Forms.LayoutOptions.End,BorderWidth=0.25,BorderColor=Color.Black};
			{
				button.SetBinding(Xamarin.Forms.Button.TextProperty,new Xamarin.Forms.Binding("duration") {  });
				button.SetBinding(Xamarin.Forms.VisualElement.WidthRequestProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"width=30") {  });
				button.SetBinding(Xamarin.Forms.Button.FontSizeProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"fontSize=10") {  });
				button.SetBinding(Xamarin.Forms.VisualElement.HeightRequestProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"height=11") {  });
				button.SetBinding(Xamarin.Forms.View.MarginProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"thickness=0,0,4,4") {  });
				button.Padding =(Thickness)new ScaleThickness{ Value="0,-1.5,0,0|0,0,0,0"}.ProvideValue(null);
			}rootGrid.Children.Add(button,0,3);
			// The title sits in column 1, row 1, on one line cut off at the tail.
			var label = new Xamarin.Forms.Label { TextColor=Color.Black,VerticalOptions=Xamarin.Forms.LayoutOptions.Fill,HorizontalOptions=Xamarin.Forms.LayoutOptions.Center,HorizontalTextAlignment=Xamarin.Forms.TextAlignment.Center,VerticalTextAlignment=Xamarin.Forms.TextAlignment.Center,FontFamily=Constants.OPENSANS_REGULAR}; 
			label.SetBinding(Xamarin.Forms.Label.TextProperty,new Xamarin.Forms.Binding("title") { });
			label.SetBinding(Xamarin.Forms.Label.FontSizeProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"fontSize=15") {  });
			label.MaxLines=1;label.Margin = (Thickness)new ScaleThickness {Value = "11,-10,11,-10"}.ProvideValue(null) ;
			label.LineBreakMode=LineBreakMode.TailTruncation;rootGrid.Children.Add(label,1,1);
			
			// The description sits in column 1, row 2, on at most two lines; it is registered by
			// name in the cell's scope.
			var label0 = new CustomLabel { StyleId="adsDescriptionLabel",TextColor=Constants.DESCRIPTION_COLOR,FontFamily=Constants.OPENSANS_REGULAR}; 
			((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("adsDescriptionLabel", label0);
			label0.SetBinding(Xamarin.Forms.Label.TextProperty,new Xamarin.Forms.Binding("description") { });
			label0.SetBinding(Xamarin.Forms.Label.FontSizeProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"fontSize=10") {  });
			label0.MaxLines=2;
			label0.LineBreakMode=LineBreakMode.TailTruncation;
			label0.VerticalOptions=Xamarin.Forms.LayoutOptions.Fill;
			label0.HorizontalOptions=Xamarin.Forms.LayoutOptions.Center;
			label0.HorizontalTextAlignment=Xamarin.Forms.TextAlignment.Center;
			label0.VerticalTextAlignment=Xamarin.Forms.TextAlignment.Center;
			label0.SetBinding(Xamarin.Forms.View.MarginProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"thickness=11,-10,11,-10") {  });rootGrid.Children.Add(label0,1,2);
			// The credit row goes in column 1, row 3. It shares that cell with watchedButton.
			var row = new Grid{ RowSpacing=0,ColumnSpacing=0,Padding=new Thickness(0),HorizontalOptions=Xamarin.Forms.LayoutOptions.CenterAndExpand,VerticalOptions=Xamarin.Forms.LayoutOptions.EndAndExpand,IsVisible=true};
					{
									row.SetBinding(Xamarin.Forms.VisualElement.HeightRequestProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"height=15"));
								{
							row.SetBinding(Xamarin.Forms.View.MarginProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"thickness=0,0,0,13"));
							// The credit row hides when the item's status equals "Watched".
							var rowWatchedTrigger = new DataTrigger(typeof(Grid)){ Binding=new Xamarin.Forms.Binding("status",BindingMode.TwoWay), Value="Watched" };
							rowWatchedTrigger.Setters.Add(new Setter{ Property=Xamarin.Forms.VisualElement.IsVisibleProperty, Value=false });
							row.Triggers.Add(rowWatchedTrigger);
							var creditBackground = new Xamarin.Forms.Button{ BackgroundColor=Color.White,BorderColor=Color.Black,BorderWidth=(double)new ScaleHeightDouble{ Value=1.0 }.ProvideValue(null),CornerRadius=(int)new ScaleHeightInt{ Value=7 }.ProvideValue(null),HorizontalOptions=Xamarin.Forms.LayoutOptions.Fill,VerticalOptions=Xamarin.Forms.LayoutOptions.Fill};
							row.Children.Add(creditBackground,0,0);
							// Both iOS and Android resolve to Center here.
							var image0 = new Xamarin.Forms.Image(){ Source="CreditIcon",HorizontalOptions=Xamarin.Forms.LayoutOptions.Start,VerticalOptions= (Xamarin.Forms.LayoutOptions)new OnPlatform<Xamarin.Forms.LayoutOptions>(){ Platforms ={new On{ Platform=new List<string>{"iOS"},Value="Center"},new On{ Platform=new List<string>{"Android"},Value="Center"}}},Aspect=Aspect.AspectFit}; 
							image0.SetBinding(Xamarin.Forms.VisualElement.WidthRequestProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"width=10") { } );
							image0.SetBinding(Xamarin.Forms.VisualElement.HeightRequestProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"height=10") {  });
							image0.SetBinding(Xamarin.Forms.View.MarginProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"thickness=8.3,0,0,0") {  });row.Children.Add(image0,0,0);
							var label1 = new Xamarin.Forms.Label{VerticalOptions=LayoutOptions.CenterAndExpand,HorizontalOptions=LayoutOptions.Start,VerticalTextAlignment=Xamarin.Forms.TextAlignment.Center,TextColor=Constants.JEEPNEY_DARK_TEXTCOLOR,FontFamily=Constants.OPENSANS_REGULAR}; 
							// For example, a credit of 5 is shown as "5 credits".
							label1.SetBinding(Xamarin.Forms.Label.TextProperty,new Xamarin.Forms.Binding("credit", stringFormat: "{0} credits"));
							label1.SetBinding(Xamarin.Forms.Label.FontSizeProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"fontSize=10") {  });
							label1.SetBinding(Xamarin.Forms.VisualElement.HeightRequestProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"height=12") {  });
							label1.Margin = (Thickness)new ScaleThickness {Value = "24,-1,10.33,0|24,0,10.33,0"}.ProvideValue(null) ;row.Children.Add(label1,0,0);
						}}
						rootGrid.Children.Add(row,1,3);Grid.SetColumnSpan(row,1);
			// The Watched badge starts hidden and shows only through the trigger below, so it
			// takes the credit row's place once status is "Watched".
			var watchedButton = new Xamarin.Forms.Button{ Text="Watched",TextColor=Color.White,CornerRadius=(int)new ScaleHeightInt{ Value=8 }.ProvideValue(null),IsVisible=false,InputTransparent=true,HorizontalOptions=Xamarin.Forms.LayoutOptions.Center,VerticalOptions=Xamarin.Forms.LayoutOptions.EndAndExpand,BackgroundColor=Constants.PINK_BUTTON_COLOR};
			watchedButton.SetBinding(Xamarin.Forms.Button.FontSizeProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"fontSize=10"));
			watchedButton.SetBinding(Xamarin.Forms.VisualElement.WidthRequestProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"width=49"));
			watchedButton.SetBinding(Xamarin.Forms.VisualElement.HeightRequestProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"height=15"));
			watchedButton.SetBinding(Xamarin.Forms.View.MarginProperty,new Xamarin.Forms.Binding(".",converter: scaleHelper,converterParameter:"thickness=0,0,0,13"));
			var buttonWatchedTrigger = new DataTrigger(typeof(Xamarin.Forms.Button)){ Binding=new Xamarin.Forms.Binding("status",BindingMode.TwoWay), Value="Watched" };
			buttonWatchedTrigger.Setters.Add(new Setter{ Property=Xamarin.Forms.VisualElement.IsVisibleProperty, Value=true });
			watchedButton.Triggers.Add(buttonWatchedTrigger);
			rootGrid.Children.Add(watchedButton,1,3);

			// A new grid is returned on each call, so no controls are shared between cells.
			return rootGrid;
		}
    }
}
