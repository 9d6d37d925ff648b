/*
 * Button built from its XAML markup; both constructors load that markup the same way.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TapView : Button
	{
		public TapView()
		{
			InitializeComponent();
		}

		public TapView(InteractionDirection _interactionDirection)
		{
			InitializeComponent();
		}
	}
}
