/*
 * Grid view that places itself at the start or end of its parent and exposes a callback for
 * completing an interaction.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BaseInteractionView2 : Grid
	{
        public Action CompleteInteraction { get; set; }

		LayoutOptions[] horizontalPosition = new LayoutOptions[] { LayoutOptions.StartAndExpand, LayoutOptions.EndAndExpand };

        public BaseInteractionView2(int position, InteractionDirection interactionDirection, int topOrder)
        {
            InitializeComponent();
			
            // Position 0 aligns start, 1 aligns end; other values throw IndexOutOfRangeException.
            this.HorizontalOptions = horizontalPosition[position];
            this.VerticalOptions = LayoutOptions.FillAndExpand;
        }

        public BaseInteractionView2()
		{
		}
	}
}
