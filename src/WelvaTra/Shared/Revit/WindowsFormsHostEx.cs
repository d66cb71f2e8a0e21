/*
 * WPF host for Windows Forms content that implements IKeyboardInputSink.TranslateAccelerator
 * explicitly and hands each keyboard message to the base TranslateAcceleratorCore.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using Message = System.Windows.Interop.MSG;

namespace WelvaTra.Shared.Revit
{
    /// <inheritdoc cref="WindowsFormsHost" />
    public class WindowsFormsHostEx : WindowsFormsHost, System.Windows.Interop.IKeyboardInputSink
    {
        /// <summary>
        /// Win32 IsDialogMessage from user32, taking a dialog handle and a Windows Forms message by
        /// reference.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool IsDialogMessage(nint hDlg, [In] ref System.Windows.Forms.Message lpMsg);

        /// <summary>
        /// Explicit interface implementation, so it is used when WPF calls through
        /// IKeyboardInputSink; the result says whether the base handled the key.
        /// </summary>
        bool System.Windows.Interop.IKeyboardInputSink.TranslateAccelerator(ref Message msg, ModifierKeys modifiers)
        {
            return base.TranslateAcceleratorCore(ref msg, modifiers);
        }
    }
}
