/*
 * Ribbon command that shows the add-in's about form via the shared Common helper, then reports
 * success.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using WelvaTra.Shared.Revit;

namespace WelvaTra.Revit.Rooms3D
{
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class AboutCommand : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string msg, ElementSet elems)
        {
            // The form receives the main Revit window's handle.
            Common.ShowAboutForm(WindowHandle.GetMainWindowHandle(commandData.Application));
            return Result.Succeeded;
        }
    }
}
