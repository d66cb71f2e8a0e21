/*
 * Shows the settings dialog over Revit: the constructor binds a view model and makes the Revit
 * window the owner, Loaded fills the view model, and OK saves before closing with a true dialog
 * result.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelvaTra.Revit.Rooms3D
{
    public partial class SettingsForm
    {
        private readonly SettingsFormViewModel _viewModel = new();

        public SettingsForm(WelvaTra.Shared.Revit.WindowHandle hWndRevit)
        {
            this.InitializeComponent();
            this.DataContext = this._viewModel;

            var interopHelper = new System.Windows.Interop.WindowInteropHelper(this);
            interopHelper.Owner = hWndRevit.Handle;
        }

        /// <summary>
        /// Initialize runs at Loaded, not in the constructor; it reads the live ribbon tabs.
        /// </summary>
        private void SettingsForm_OnLoaded(object sender, RoutedEventArgs e)
        {
            this._viewModel.Initialize();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this._viewModel.SaveSettings();
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Setting an auto column to width 0 and back to Auto makes the grid measure it again, so
        /// the column fits newly bound values; columns with other widths are left alone.
        /// </summary>
        private void DataGrid_OnTargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            if (sender is not DataGrid dataGrid) return;
            foreach (DataGridColumn col in dataGrid.Columns)
            {
                if (col.Width == DataGridLength.Auto)
                {
                    col.Width = new DataGridLength(0);
                    col.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                }
            }
            dataGrid.UpdateLayout();
        }
    }
}
