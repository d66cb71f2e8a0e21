#region Namespaces

using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using WelvaTra.Shared.Revit;

#endregion

namespace WelvaTra.Revit.Rooms3D
{
	/// <summary>
	/// Selects the masses that were stored for the given items.
	/// </summary>
	internal class SelectMassesEventHandler : ExternalEventHandlerBase
	{
		// Static objects
		private static ExternalEvent _selectMassesEvent;
		private static List<ItemBase> _items;


		// Methods -> Override from ExternalEventHandlerBase
		public override string GetName()
		{
			return GetType()
			   .Name;
		}


		// Methods -> Override from IExternalEventHandler
		public override void Execute(UIApplication uiApp)
		{
			// Get element ids from selected printable items from our Rooms3DPanel
			if ((_items is null) || (_items.Count == 0))
			{
				return;
			}

			// The ids are looked up in the document that owns the active view.
			Document document = Rooms3DPlugin.UiDoc.ActiveView.Document;
			var elementIds = new List<ElementId>();
			foreach (var item in _items)
			{
				try
				{
					if (item.LinkInstance is null)
					{
						Element data = ElementDataStorage.GetData(item.Element);
						// Stored masses may have been deleted by the user, so invalid or missing
						// ones are skipped.
						if ((data is not null) && (data.Id != ElementId.InvalidElementId) && data.IsValidObject)
						{
							elementIds.Add(data.Id);
						}
					}
					else
					{
						Element data = LinkedElementDataStorage.GetData(item.LinkInstance, item.Element);
						if ((data is not null) && (data.Id != ElementId.InvalidElementId) && data.IsValidObject)
						{
							elementIds.Add(data.Id);
						}
					}
				}
				catch (Exception)
				{ }
			}


			// Select elements from the active document
			Rooms3DPlugin.UiDoc.Selection.SetElementIds(elementIds);

			// Activate the document view if needed in order for the selection to be visible
			RevitUtils.ActivateViewWithMouseMiddleClick(Rooms3DPlugin.UiDoc);
			Rooms3DPlugin.UiDoc.RefreshActiveView();
		}


		// Methods -> Other
		internal static void Create()
		{
			// Event to support our panel commands
			_selectMassesEvent = ExternalEvent.Create(new SelectMassesEventHandler());
		}

		internal static void InvokeCommand(List<ItemBase> items)
		{
			// Set our items to be processed by the event
			_items = items;

			// Terminate previously running invocation to give way to the current one
			TerminateRunningInvocation();

			// Invoke our event
			_selectMassesEvent.Raise();
		}
	}
}
