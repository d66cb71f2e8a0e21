#region Namespaces

using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

#endregion

namespace WelvaTra.Revit.Rooms3D
{
	/// <summary>
	/// Writes the color scheme wrappers into the document's extensible storage.
	/// </summary>
	internal class SaveColorSchemeSettingsEventHandler : ExternalEventHandlerBase
	{
		// Static objects
		private static ExternalEvent _saveSettingsEvent;
		private static List<ItemTypeWrapper> _itemTypeWrappers;


		// Methods -> Override from ExternalEventHandlerBase
		public override string GetName()
		{
			return GetType()
			   .Name;
		}


		// Methods -> Override from IExternalEventHandler
		public override void Execute(UIApplication uiApp)
		{
			// An empty or null list saves nothing, so the stored data is never cleared through
			// this path.
			if ((_itemTypeWrappers is null) || (_itemTypeWrappers.Count == 0))
			{
				return;
			}

			// Get current document and check if it's null
			Document document = Rooms3DPlugin.Doc;
			if (document is null)
			{
				return;
			}

			// Save the list as an extensible storage in the current Revit document
			using (Transaction trans = new Transaction(document, "Save 3D Rooms settings"))
			{
				trans.Start();

				// Save data in the document using ExtensibleStorage
				ColorSchemeDataStorage.SaveData(document, trans, _itemTypeWrappers);

				trans.Commit();
			}
		}


		// Methods -> Other
		internal static void Create()
		{
			// Event to support our panel command that sets data in the document
			_saveSettingsEvent = ExternalEvent.Create(new SaveColorSchemeSettingsEventHandler());
		}

		internal static void InvokeCommand(List<ItemTypeWrapper> itemTypeWrappers)
		{
			// Set our item wrappers to be processed by the event
			_itemTypeWrappers = itemTypeWrappers;

			// Invoke our event
			_saveSettingsEvent.Raise();
		}
	}
}
