/*
 * Hosts this WPF control as a Revit dockable pane that opens floating, and loads the plugin's
 * shared browser view model when the control loads, unless that model is already initialized.
 */
using Autodesk.Revit.UI;

using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace WelvaTra.Revit.Rooms3D
{
    [DesignTimeVisible(false)]
    internal partial class Rooms3DBrowserDockPanel : UserControl, IDockablePaneProvider
    {
        public Rooms3DBrowserDockPanel()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the pane is re-shown, so this check stops the data being
            // loaded more than once.
            if (!Rooms3DPlugin.BrowserViewModel.IsInitialized)
            {
                Rooms3DPlugin.BrowserViewModel.LoadData();
            }
        }

        #region DockablePane
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;

            //Now set the initial configuration of the dockable pane:
            data.VisibleByDefault = true;
            data.InitialState.DockPosition = DockPosition.Floating;
            // The rectangle is left, top, right, bottom, so the pane opens 800 wide and 400 high.
            data.InitialState.SetFloatingRectangle(new Autodesk.Revit.DB.Rectangle(400, 400, 1200, 800));
            data.EditorInteraction.InteractionType = EditorInteractionType.KeepAlive;
        }
        #endregion
    }
}
