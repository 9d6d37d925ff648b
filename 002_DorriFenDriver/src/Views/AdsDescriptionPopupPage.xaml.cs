/*
 * Builds this partial page's markup-defined controls through InitializeComponent when it is
 * constructed.
 */
using DorriFen.Driver;

namespace DorriFen.Driver.Views
{
    public partial class AdsDescriptionPopupPage
    {
        #region Constroctor
        public AdsDescriptionPopupPage()
        {
            InitializeComponent();
        }
        #endregion
    }
}
