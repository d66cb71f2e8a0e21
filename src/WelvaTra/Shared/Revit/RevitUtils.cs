using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace WelvaTra.Shared.Revit
{
    internal static class RevitUtils
    {
        internal static ElementId GetSolidLinePatternId()
        {
            return LinePatternElement.GetSolidPatternId();
        }

        /// <summary>
        /// InvalidElementId when the document has no solid fill pattern.
        /// </summary>
        internal static ElementId GetSolidFillPatternId(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(FillPatternElement))
                .Cast<FillPatternElement>()
                .FirstOrDefault(t => t.GetFillPattern().IsSolidFill)?.Id ?? ElementId.InvalidElementId;
        }

        /// <summary>
        /// Gives the element's projection lines and surface the colours and patterns in the view.
        /// </summary>
        internal static void OverrideElementColors(View view, Element element, ElementId linePatternId, ElementId fillPatternId,
            Color lineColor, Color fillColor, int transparency)
        {
            var settings = new OverrideGraphicSettings();
            settings.SetProjectionLinePatternId(linePatternId);
            settings.SetProjectionLineColor(lineColor);
            settings.SetSurfaceForegroundPatternId(fillPatternId);
            settings.SetSurfaceForegroundPatternColor(fillColor);
            settings.SetSurfaceTransparency(transparency);
            view.SetElementOverrides(element.Id, settings);
        }

        /// <summary>
        /// A middle click in the centre of the active view's window makes Revit show a selection
        /// that was set from outside the view; the cursor is put back afterwards.
        /// </summary>
        internal static void ActivateViewWithMouseMiddleClick(UIDocument uiDoc)
        {
            var viewId = uiDoc?.ActiveView?.Id;
            var uiView = uiDoc?.GetOpenUIViews().FirstOrDefault(t => t.ViewId == viewId);
            if (uiView == null) return;

            var rect = uiView.GetWindowRectangle();
            NativeMethods.GetCursorPos(out var cursor);
            NativeMethods.SetCursorPos((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
            NativeMethods.mouse_event(NativeMethods.MOUSEEVENTF_MIDDLEDOWN, 0, 0, 0, 0);
            NativeMethods.mouse_event(NativeMethods.MOUSEEVENTF_MIDDLEUP, 0, 0, 0, 0);
            NativeMethods.SetCursorPos(cursor.X, cursor.Y);
        }
    }
}
