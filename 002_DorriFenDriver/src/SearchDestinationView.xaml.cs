/*
 * Frame-based view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DorriFen.Driver
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchDestinationView : Frame
    {
        public SearchDestinationView()
        {
            // Builds the XAML-declared children into this frame.
            InitializeComponent();
        }
    }
}
