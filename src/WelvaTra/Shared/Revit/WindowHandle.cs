/*
 * Wraps a raw window handle as a Windows Forms IWin32Window, for example to give a dialog an owner
 * window.
 */
using System.Windows.Forms;
using Autodesk.Revit.UI;

namespace WelvaTra.Shared.Revit
{
    /// <inheritdoc />
    public class WindowHandle : IWin32Window
    {
        /// <inheritdoc />
        public nint Handle { get; }

        /// <inheritdoc />
        public WindowHandle(nint handle) => Handle = handle;

        /// <summary>
        /// Without a UIApplication it falls back to the current process's main window handle, which
        /// is zero if the process has no main window.
        /// </summary>
        internal static WindowHandle GetMainWindowHandle(UIApplication uiApp) =>
            new(uiApp != null
                    ? uiApp.MainWindowHandle
                    : System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
    }
}
