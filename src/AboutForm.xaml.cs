/*
 * Creates the about window, binds it to a new AboutFormViewModel and sets the given Revit window
 * handle as owner.
 */
using WelvaTra.Shared.Revit;

namespace WelvaTra.Revit.Rooms3D
{
    public partial class AboutForm
    {
        public AboutForm(WindowHandle hWndRevit)
        {
            this.InitializeComponent();

            this.DataContext = new AboutFormViewModel();
            var interopHelper = new System.Windows.Interop.WindowInteropHelper(this);
            interopHelper.Owner = hWndRevit.Handle;
        }
    }
}
