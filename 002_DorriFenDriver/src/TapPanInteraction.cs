/*
 * Chains a tap button and a pan area that share one alignment, set from the direction, and shows
 * them one at a time. With topOrder 1 the tap comes first and reveals the pan, and the pan's
 * completion raises CompleteInteraction. With topOrder 2 the pan comes first and reveals the tap,
 * and the tap then completes the interaction. Other topOrder values do nothing in either handler.
 */
using System;
using Xamarin.Forms;

namespace DorriFen.Driver
{
	public class TapPanInteraction : BaseInteractionView2
	{
		TapView tapView;
		PanView panView;
		int _topOrder;
		public TapPanInteraction(int position, InteractionDirection interactionDirection, int topOrder) : base(position, interactionDirection, topOrder)
		{
            _topOrder = topOrder;

           // Only GoingUp aligns to End; any other direction aligns to Start.
           var layoutAlignment = interactionDirection == InteractionDirection.GoingUp ? LayoutOptions.End : LayoutOptions.Start;

            
            tapView = new TapView()
            {
                VerticalOptions = layoutAlignment

            };
            tapView.Clicked += TapView_Clicked;

            panView = new PanView()
            {
                VerticalOptions = layoutAlignment,
                PanDirection = interactionDirection
            };
            panView.CompletePanInteraction += CompletePanAction;

            Children.Add(tapView);
            this.WidthRequest = ScaleCS.ScaleWidth(100);
            this.HeightRequest = App.ScreenWidth;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.BackgroundColor = Color.Teal;
            Children.Add(panView);
            // Must run after both views exist, since it sets the visibility of both.
            InitTopOrder();

           
		}

        void InitTopOrder()
        {
            switch (_topOrder)
            {
                case 1:
                    panView.IsVisible = false;
                    tapView.IsVisible = true;
                    break;
                case 2:
                    panView.IsVisible = true;
                    tapView.IsVisible = false;
                    break;
            }
        }

        /// <summary>
        /// Hides whichever control raised the event, read as a Button, rather than going through
        /// the tapView field.
        /// </summary>
        void TapView_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;

            if (_topOrder == 1)
            {
                button.IsVisible = false;
                panView.IsVisible = true;
            }
            else if (_topOrder == 2)
            {
                CompleteInteraction?.Invoke();
            }
        }

        /// <summary>
        /// A pan is the last step with topOrder 1 and the first step with topOrder 2, where it
        /// swaps back to the tap view.
        /// </summary>
        void CompletePanAction(PanView sender)
        {
            if (_topOrder == 1)
            {
                CompleteInteraction?.Invoke();
            }
            else if (_topOrder == 2)
            {
                panView.IsVisible = false;
                tapView.IsVisible = true;
            }
        }
    }
}
