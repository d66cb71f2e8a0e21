#region Namespaces

using System;
using Autodesk.Revit.UI;
using WelvaTra.Shared.Revit;

#endregion

namespace WelvaTra.Revit.Rooms3D
{
	/// <summary>
	/// Base class for the panel's external event handlers.
	/// </summary>
	internal abstract class ExternalEventHandlerBase : IExternalEventHandler
	{
		// Methods -> Protected Static
		protected static void TerminateRunningInvocation()
		{
			// First ESC event is for closing the previous running dialog
			IntPtr windowHandle = WindowHandle.GetMainWindowHandle(Rooms3DPlugin.UiApp).Handle;
			// PostMessage queues the keys without waiting, so both presses arrive after this
			// method returns, possibly after Raise.
			NativeMethods.PostMessage(windowHandle, (uint)NativeMethods.KeyboardCommands.WM_KEYDOWN, (uint)NativeMethods.VirtualKeyStates.VK_ESCAPE, 0);

			// Second ESC event is to make Revit lose focus
			NativeMethods.PostMessage(windowHandle, (uint)NativeMethods.KeyboardCommands.WM_KEYDOWN, (uint)NativeMethods.VirtualKeyStates.VK_ESCAPE, 0);
		}


		// Methods -> Abstract
		public abstract string GetName();


		// Methods -> Override from IExternalEventHandler
		public abstract void Execute(UIApplication uiapp);
	}
}
