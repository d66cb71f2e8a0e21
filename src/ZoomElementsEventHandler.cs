#region Namespaces

using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

#endregion

namespace WelvaTra.Revit.Rooms3D
{
	/// <summary>
	/// Zooms to the selected items by creating throwaway shapes and then undoing them.
	/// </summary>
	internal class ZoomElementsEventHandler : ExternalEventHandlerBase
	{
		// Static objects
		private static ExternalEvent _zoomElementsEvent;


		// Methods -> Override from ExternalEventHandlerBase
		public override string GetName()
		{
			return GetType()
			   .Name;
		}


		// Methods -> Override from IExternalEventHandler
		public override void Execute(UIApplication uiApp)
		{
			// Get selected element ids from our Rooms3DPanel
			var items = Rooms3DPlugin.BrowserViewModel.GetSelectedItems(false, false);
			if (items.Count == 0)
			{
				return;
			}


			// Get geometry objects
			var geometryObjects = Common.GetGeometryObjects(items, out _);
			// Items with no geometry give an empty result, and nothing is zoomed.
			if (geometryObjects.Count == 0)
			{
				return;
			}

			// Create a transaction group so as to not create undesired elements
			using (TransactionGroup tg = new TransactionGroup(Rooms3DPlugin.Doc, "TemporaryTransactionGroupZoomElements"))
			{
				tg.Start();

				var elementIds = new System.Collections.Generic.List<ElementId>();

				// Create temporary elements
				using (Transaction trans = new Transaction(Rooms3DPlugin.Doc, "TemporaryTransactionZoomElements"))
				{
					trans.Start();

					foreach (var geometryObject in geometryObjects)
					{
						try
						{
							// OST_Floors is only used as a host category for the temporary shape;
							// it is never kept.
							DirectShape ds = DirectShape.CreateElement(Rooms3DPlugin.Doc, new ElementId(BuiltInCategory.OST_Floors));
							ds.SetShape(new System.Collections.Generic.List<GeometryObject> { geometryObject.Value });
							// A shape that fails to build is skipped, and the zoom covers the ones
							// that remain.
							elementIds.Add(ds.Id);
						}
						catch (Exception)
						{ }
					}

					trans.Commit();
				}

				// Show elements
				if (elementIds.Count > 0)
				{
					// ShowElements must run before the rollback, while the temporary ids still
					// exist.
					Rooms3DPlugin.UiApp.ActiveUIDocument.ShowElements(elementIds);
					Rooms3DPlugin.UiDoc.UpdateAllOpenViews();
				}

				// Rollback our transaction group
				tg.RollBack();
			}
		}


		// Methods -> Other
		internal static void Create()
		{
			// Event to support our panel commands
			_zoomElementsEvent = ExternalEvent.Create(new ZoomElementsEventHandler());
		}

		internal static void InvokeCommand()
		{
			// Invoke our event
			_zoomElementsEvent.Raise();
		}
	}
}
