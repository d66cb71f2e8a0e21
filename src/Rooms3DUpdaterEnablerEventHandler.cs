#region Namespaces

using Autodesk.Revit.UI;

#endregion

namespace WelvaTra.Revit.Rooms3D
{
	/// <summary>
	/// Registers or unregisters all three updaters together, following
	/// Rooms3DPlugin.IsUpdaterEnabled.
	/// </summary>
	internal class Rooms3DUpdaterEnablerEventHandler : ExternalEventHandlerBase
	{
		// Static objects
		private static ExternalEvent _rooms3DUpdaterEnablerEvent;


		// Methods -> Override from ExternalEventHandlerBase
		public override string GetName()
		{
			return GetType()
			   .Name;
		}


		// Methods -> Override from IExternalEventHandler
		public override void Execute(UIApplication uiApp)
		{
			// Enable or disable updaters
			if (Rooms3DPlugin.IsUpdaterEnabled)
			{
				// Enable and Disable run inside an external event so that they execute in a valid
				// API context, not from the panel's UI thread.
				Rooms3DUpdater.Enable();
				Rooms3DLinkUpdater.Enable();
				Rooms3DSchemeUpdater.Enable();
			}
			else
			{
				Rooms3DUpdater.Disable();
				Rooms3DLinkUpdater.Disable();
				Rooms3DSchemeUpdater.Disable();
			}
		}


		// Methods -> Other
		internal static void Create()
		{
			// Event to enable or disable our Rooms3DUpdater
			_rooms3DUpdaterEnablerEvent = ExternalEvent.Create(new Rooms3DUpdaterEnablerEventHandler());
		}

		internal static void InvokeCommand()
		{
			// Invoke our event
			_rooms3DUpdaterEnablerEvent.Raise();
		}
	}
}
