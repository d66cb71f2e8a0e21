/*
 * Creates one dockable pane that hosts a Rooms3DBrowserDockPanel under a fixed GUID, then shows,
 * hides or queries that pane by its id. RegisterPalettes must run before the other members,
 * because they look the pane up through the id it stores.
 */
using System;
using Autodesk.Revit.UI;

namespace WelvaTra.Revit.Rooms3D
{
    static class PaletteManager
    {
        static readonly Guid BrowserPaletteGuid = new Guid("F1D6FCB2-D4A6-4D4F-B5E6-4EE2D31E347E");

        internal static DockablePaneId BrowserPalettePaneId { get; private set; }
        internal static Rooms3DBrowserDockPanel BrowserPalette { get; private set; }

        /// <summary>
        /// False when UiApp is null or GetDockablePane returns null for the stored id.
        /// </summary>
        internal static bool IsBrowserPaletteVisible => Rooms3DPlugin.UiApp?.GetDockablePane(BrowserPalettePaneId)?.IsShown() ?? false;

        internal static void RegisterPalettes(UIControlledApplication application)
        {
            BrowserPalette = new Rooms3DBrowserDockPanel();
            BrowserPalettePaneId = new DockablePaneId(BrowserPaletteGuid);
            application.RegisterDockablePane(BrowserPalettePaneId, " 3D Rooms", BrowserPalette);
        }

        internal static void ShowBrowserPalette(UIApplication application)
        {
            application?.GetDockablePane(BrowserPalettePaneId)?.Show();
        }

        internal static void HideBrowserPalette(UIApplication application)
        {
            application?.GetDockablePane(BrowserPalettePaneId)?.Hide();
        }
    }
}
