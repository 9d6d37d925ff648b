/*
 * Makes a grid that, when built with a direction, listens for one swipe that way, fades and slides
 * itself out by ScaleCS.ScaleHeight(100), then passes the sender to CompleteSwipeInteraction. The
 * parameterless constructor attaches no gesture, so such views never react to swipes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DorriFen.Driver.Models;


namespace DorriFen.Driver
{
	public partial class SwipeView : Grid
	{
		InteractionDirection interactionDirection;
		//Define new property
		public static readonly BindableProperty DirectionProperty =
		  BindableProperty.Create("Direction", typeof(InteractionDirection), typeof(SwipeView), InteractionDirection.GoingDown,BindingMode.TwoWay);
		public InteractionDirection Direction
		{
			get { return (InteractionDirection)GetValue(DirectionProperty); }
			set { SetValue(DirectionProperty, value); }
		}

		/// <summary>
		/// Runs only after the slide-out animation finishes; when null, nothing is notified.
		/// </summary>
		public Action<SwipeView> CompleteSwipeInteraction { get; set; }

		public SwipeView()
		{
			InitializeComponent();
		}
		public SwipeView(InteractionDirection _interactionDirection)
		{
			InitializeComponent();
			interactionDirection = _interactionDirection;
			Direction = _interactionDirection;
			// GoingDown maps to a downward swipe and every other value to an upward one.
			var swipeGesture = new SwipeGestureRecognizer
			{
				Direction = interactionDirection == InteractionDirection.GoingDown ? SwipeDirection.Down : SwipeDirection.Up
			};
			swipeGesture.Swiped += SwipeGesture_Swiped;
			GestureRecognizers.Add(swipeGesture);
		}

		async void SwipeGesture_Swiped(object sender, SwipedEventArgs e)
		{
			var view = sender as SwipeView;
			var direction = e.Direction;
			switch (direction)
			{
				case SwipeDirection.Up:
					// Not awaited, so the 150 ms fade runs alongside the slide rather than before
					// it.
					this.FadeTo(0, 150);
					await this.TranslateTo(0, -(ScaleCS.ScaleHeight(100)), 150);
					CompleteSwipeInteraction?.Invoke(view);
					break;
				case SwipeDirection.Down:
					this.FadeTo(0, 150);
					await this.TranslateTo(0, ScaleCS.ScaleHeight(100), 150);
					CompleteSwipeInteraction?.Invoke(view);
					break;
			}

		}
	}
}
