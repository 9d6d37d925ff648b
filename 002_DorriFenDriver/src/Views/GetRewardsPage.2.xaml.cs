using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DorriFen.Driver.ChangeEvents;
using DorriFen.Driver.Factories;
using DorriFen.Driver.Helpers;
using DorriFen.Driver.ViewModels;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GetRewardsPage 
    {
        Task slideMenuTask, adTask,animationTask;

        private bool isPage;
        private bool isAppear;
        public GetRewardsPage()
        {
            InitializeComponent();
            listView.SelectionChanged += OnSelectionChanged;
            SetContentPosition();
        }

        public GetRewardsPage(List<UnpaidReward> parentValues) : this()
        {
            // This relies on ViewModelLocator having already set a GetRewardsPageViewModel as
            // BindingContext during this().
            var viewModel = BindingContext as GetRewardsPageViewModel;

            viewModel.IsUnpaid = true;
            viewModel.RewardsList = parentValues;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the hardware back button. Closing happens only through
            // OnBackClicked.
            return true;
        }

        void OnBackClicked(object sender, EventArgs e)
        {
            OnBackButtonPressed();
            IsBusy = true;
            slideMenuTask = this.SlideMenu(0, true);
            adTask = this.AdOut(adTimer);
        }

        protected override async void OnDisappearing()
        { 
            // isPage is set only after the first layout, so a page that was never laid out does
            // not fade.
            if (isPage)
                await this.FadeTo(0, Helpers.Constants.FADE_DURATION, Easing.CubicInOut);
        }
       

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);
            // LayoutChildren runs on every layout pass, so isAppear limits the slide-in, grid
            // layout and ad to the first pass. If IsBusy is already set, that pass is skipped.
            if (!isAppear)
            {
                if (IsBusy)
                    return;
                else
                    IsBusy = true;
                isAppear = true;
                isPage = true;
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
            // These bindings are set again on every layout pass, after the one-time block.
            listView.SetBinding(SfListView.AutoFitModeProperty, new Binding("Autofit") { Source = BindingContext, Mode = BindingMode.Default });


            listView.SetBinding(SfListView.ItemsSourceProperty, new Binding("DriverRewards") { Source = BindingContext, Mode = BindingMode.Default });
        }

        private void SetContentPosition()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();


            LoadImageFactory.LoadFactory(imageZone, BindingContext, "FlagUrl");
        }

        void OnSelectionChanged(object sender, Syncfusion.ListView.XForms.ItemSelectionChangedEventArgs e)
        {
            try
            {
                // An empty AddedItems, or an item that is not an UnpaidReward, throws here and the
                // empty catch below ignores it.
                var rewardData = e.AddedItems[0] as UnpaidReward;
                lvSelectionBorder.IsVisible = true;
                // Index is treated as 1-based with rows 66 high, so Index 3 puts the border at
                // 132. The height of 67 overlaps one pixel past the row.
                lvSelectionBorder.TranslationY = (rewardData.Index - 1) * 66;
                lvSelectionBorder.HeightRequest = 67;
                if (Content.IsVisible)
                    animationTask = Task.Factory.StartNew(async () => {
                    lvSelectionBorder.TranslationX = (double)rewardData.TransalationValue;
                    await lvSelectionBorder.TranslateTo(0, (rewardData.Index - 1) * 66, 0);
                    // Each selection of the same reward starts its border 25 further along X than
                    // the last time.
                    rewardData.TransalationValue += 25;
                    Device.BeginInvokeOnMainThread(() =>
                    {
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
    }
}
