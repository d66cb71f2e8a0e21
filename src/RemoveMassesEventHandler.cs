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
	/// Deletes each item's mass and its storage entry in a single transaction.
	/// </summary>
	internal class RemoveMassesEventHandler : ExternalEventHandlerBase
	{
		// Static objects
		private static ExternalEvent _removeMassesEvent;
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

			// Remove masses
			using (Transaction trans = new Transaction(Rooms3DPlugin.Doc, "Remove Masses"))
			{
				trans.Start();
				foreach (var item in _items)
				{
					try
					{
						if (item.LinkInstance is null)
						{
							Element data = ElementDataStorage.GetData(item.Element);
							if (data is not null)
							{
								Rooms3DPlugin.Doc.Delete(data.Id);
							}

							// The storage entry is removed even when no mass is found, so dangling
							// records get cleaned up.
							ElementDataStorage.RemoveData(trans, item.Element);
						}
						else
						{
							Element data = LinkedElementDataStorage.GetData(item.LinkInstance, item.Element);
							if (data is not null)
							{
								Rooms3DPlugin.Doc.Delete(data.Id);
							}

							LinkedElementDataStorage.RemoveData(trans, item.LinkInstance, item.Element);
						}
					}
					catch (Exception ex)
					{
						TaskDialogEx.ShowError("Error", ex.Message, ex.StackTrace);
					}
				}

				trans.Commit();
			}
		}


		// Methods -> Other
		internal static void Create()
		{
			// Event to support our panel commands
			_removeMassesEvent = ExternalEvent.Create(new RemoveMassesEventHandler());
		}

		internal static void InvokeCommand(List<ItemBase> items)
		{
			// Set our items to be processed by the event
			_items = items;

			// Terminate previously running invocation to give way to the current one
			TerminateRunningInvocation();

			// Invoke our event
			_removeMassesEvent.Raise();
		}
	}
}
