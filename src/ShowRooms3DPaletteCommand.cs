/*
 * Ribbon command that shows the dockable rooms pane and fills its shared view model on first use.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace WelvaTra.Revit.Rooms3D
{
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ShowRooms3DPaletteCommand : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string msg, ElementSet elems)
        {
            // Show the dockable browser pane
            PaletteManager.ShowBrowserPalette(commandData.Application);

            // Data loads only while the view model is uninitialized, so later clicks just reshow
            // the pane without reloading.
            if (!Rooms3DPlugin.BrowserViewModel.IsInitialized)
            {
                Rooms3DPlugin.BrowserViewModel.LoadData();
            }

            return Result.Succeeded;
        }
    }
}
