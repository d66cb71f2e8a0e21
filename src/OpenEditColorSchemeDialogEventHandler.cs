#region Namespaces

using Autodesk.Revit.UI;

#endregion

namespace WelvaTra.Revit.Rooms3D
{
	/// <summary>
	/// Opens Revit's built-in color fill schemes dialog from the panel.
	/// </summary>
	internal class OpenEditColorSchemeDialogEventHandler : ExternalEventHandlerBase
	{
		// Static objects
		private static ExternalEvent _openEditColorSchemeDialogEvent;


		// Methods -> Override from ExternalEventHandlerBase
		public override string GetName()
		{
			return GetType()
			   .Name;
		}


		// Methods -> Override from IExternalEventHandler
		public override void Execute(UIApplication uiApp)
		{
			// Post the command that opens the color scheme dialog
			Rooms3DPlugin.UiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.ColorSchemes));
		}


		// Methods -> Other
		internal static void Create()
		{
			// Event to open the color scheme dialog
			_openEditColorSchemeDialogEvent = ExternalEvent.Create(new OpenEditColorSchemeDialogEventHandler());
		}

		internal static void InvokeCommand()
		{
			// Invoke our event
			_openEditColorSchemeDialogEvent.Raise();
		}
	}
}
