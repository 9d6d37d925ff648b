/*
 * Builds a two-step gesture strip from two pan areas that pan in opposite directions, with only
 * one of them visible at a time. One random draw in the constructor sets the first area's
 * direction and alignment, and the second area gets the inverse. topOrder picks which area is
 * shown first. When that area reports a finished pan, it is hidden and the other is shown; a
 * finished pan on the second area raises CompleteInteraction. If topOrder is neither 1 nor 2,
 * visibility is never set and completions do nothing.
 */
using Xamarin.Forms;
using System;

namespace DorriFen.Driver
{
	public class PanPanInteraction : BaseInteractionView2
	{
		PanView panView1;
		PanView panView2;

		Random rnd;
		int _topOrder;
		InteractionDirection _direction;
		public PanPanInteraction(int position, InteractionDirection interactionDirection, int topOrder) : base(position, interactionDirection, topOrder)
		{
            _topOrder = topOrder;
            rnd = new Random();
            var layoutAlignment = new LayoutOptions[] { LayoutOptions.EndAndExpand, LayoutOptions.Start };
            var directions = new InteractionDirection[] { InteractionDirection.GoingUp, InteractionDirection.GoingDown };
            // Next(0, 2) returns 0 or 1, and the same index picks both arrays. So 0 gives
            // EndAndExpand with GoingUp, and 1 gives Start with GoingDown.
            var rndNr = rnd.Next(0, 2);
            var verticalRandomAlignement = layoutAlignment[rndNr];
            var randomDirection = directions[rndNr];
            panView1 = new PanView()
            {
                VerticalOptions = verticalRandomAlignement,
                PanDirection = randomDirection                
            };
            panView1.CompletePanInteraction += CompletePanAction;
            // Mirrors panView1. If panView1 pans GoingDown, this one pans GoingUp aligned End;
            // otherwise it pans GoingDown aligned Start.
            panView2 = new PanView()
            {
                VerticalOptions = randomDirection == InteractionDirection.GoingDown ? LayoutOptions.End : LayoutOptions.Start,
                PanDirection = randomDirection == InteractionDirection.GoingDown ? InteractionDirection.GoingUp : InteractionDirection.GoingDown
            };
            panView2.CompletePanInteraction += CompletePanAction;
           
            this.WidthRequest = ScaleCS.ScaleWidth(100);
            this.HeightRequest = App.ScreenWidth;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.BackgroundColor = Color.Teal;

            Children.Add(panView1);
            Children.Add(panView2);
            // Runs last because it sets visibility on both pan views, which must already exist.
            InitTopOrder();
            
		}

        void InitTopOrder()
        {
            switch (_topOrder)
            {
                case 1:
                    panView2.IsVisible = false;
                    panView1.IsVisible = true;
                    break;
                case 2:
                    panView2.IsVisible = true;
                    panView1.IsVisible = false;
                    break;
            }
        }

        /// <summary>
        /// Both pan views share this handler, so the sender tells which step finished. With
        /// topOrder 1, panView1 finishing reveals panView2, and anything else completes the
        /// interaction; topOrder 2 is the mirror.
        /// </summary>
        void CompletePanAction(PanView sender)
        {
            if (_topOrder == 1)
            {
                if (sender == panView1)
                {
                    panView1.IsVisible = false;
                    panView2.IsVisible = true;
                }
                else
                {
                    CompleteInteraction?.Invoke();                    
                }
            }
            else if (_topOrder == 2)
            {
                if (sender == panView2)
                {
                    panView2.IsVisible = false;
                    panView1.IsVisible = true;
                }
                else
                {
                    CompleteInteraction?.Invoke();        

                }
            }
        }
    }
}
