/*
 * A card view whose bindable IsOpenCard flag animates it open or closed. Opening grows the jeep
 * image, then the bottom strip, and shows the driver details only once that finishes. Closing
 * hides the details at once and shrinks both parts in reverse order. Both directions commit under
 * the same animation name on the view, so starting one replaces any still running.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class JeepneyInfoView : ContentView
	{
		#region PUBLIC PROPERTIES
		/// <summary>
		/// Defaults to false, and the callback fires only on a real value change, so nothing
		/// animates until the flag first becomes true.
		/// </summary>
		public static readonly BindableProperty IsOpenCardProperty =
			BindableProperty.Create(nameof(IsOpenCard),
									typeof(bool),
									typeof(JeepneyInfoView),
									false,
									BindingMode.OneWay,
									propertyChanged: OnIsOpenCardChanged);

		public bool IsOpenCard
		{
			get => (bool)GetValue(IsOpenCardProperty);
			set => SetValue(IsOpenCardProperty, value);
		}
		#endregion

		#region PRIVATE METHODS
		private static void OnIsOpenCardChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var view = bindable as JeepneyInfoView;

			if ((bool)newValue)
			{
				var animation = new Animation();
				// Over 300 ms, the jeep image grows during the first 70% (0–210 ms) and the bottom
				// strip during the last 30%.
				animation.Add(0.7, 1.0, new Animation(
										v => view.bottomView.HeightRequest = v,
										0, ScaleCS.ScaleHeight(55)));
				animation.Add(0, 0.7, new Animation(
										v => view.jeepImage.HeightRequest = v,
										0, ScaleCS.ScaleHeight(186)));
				animation.Commit(view, "ViewAnimation", rate: 25, length: 300, easing: Easing.Linear, finished: (a, b) =>
				{
					// An opening aborted by a close leaves the details hidden.
					if (b)
						return;
					view.driverImage.IsVisible = true;
					view.driverName.IsVisible = true;
					view.starImage.IsVisible = true;
					view.driverRating.IsVisible = true;
				}, repeat: () => false);
			}
			else
			{
				view.driverImage.IsVisible = false;
				view.driverName.IsVisible = false;
				view.starImage.IsVisible = false;
				view.driverRating.IsVisible = false;

				var animation = new Animation();
				// Starts from the current heights, so a close that interrupts an opening shrinks
				// from wherever the opening stopped.
				animation.Add(0, 0.3, new Animation(
										v => view.bottomView.HeightRequest = v,
										view.bottomView.HeightRequest, 0));
				animation.Add(0.3, 1.0, new Animation(
										v => view.jeepImage.HeightRequest = v,
										view.jeepImage.HeightRequest, 0));
				animation.Commit(view, "ViewAnimation", rate: 25, length: 300, easing: Easing.Linear, finished: (a, b) =>
				{
				}, repeat: () => false);
			}
		}
		#endregion

		public JeepneyInfoView()
		{
			InitializeComponent();
		}
	}
}
