/*
 * Ribbon command that opens the shared settings form and always reports success to Revit.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using WelvaTra.Shared.Revit;

namespace WelvaTra.Revit.Rooms3D
{
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class SettingsCommand : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string msg, ElementSet elems)
        {
            // The form gets the main Revit window's handle; no result is read back here.
            Common.ShowSettingsForm(WindowHandle.GetMainWindowHandle(commandData.Application));
            return Result.Succeeded;
        }
    }
}
