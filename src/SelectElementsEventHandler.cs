#region Namespaces

using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using WelvaTra.Shared.Revit;

#endregion

namespace WelvaTra.Revit.Rooms3D
{
	/// <summary>
	/// Selects the panel's chosen elements in Revit and brings them into view.
	/// </summary>
	internal class SelectElementsEventHandler : ExternalEventHandlerBase
	{
		// Static objects
		private static ExternalEvent _selectElementsEvent;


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
			var elementIds = Rooms3DPlugin.BrowserViewModel.GetSelectedItems(false, false)
			   .Select(t =>
			    {
				    // Get valid element
				    if ((t.LinkInstance is not null) && t.LinkInstance.IsValidObject)
				    {
					    // For linked elements the link instance is selected, because elements
					    // inside a link cannot be selected by their own id in the host document.
					    return t.LinkInstance.Id;
				    }
				    else if ((t.Element is not null) && (t.Element.Id != ElementId.InvalidElementId) && t.Element.IsValidObject)
				    {
					    return t.Element.Id;
				    }

				    return null;
			    })
			   .Where(t => t is not null)
			   .ToList();
			if (elementIds.Count == 0)
			{
				return;
			}

			// Show elements
			if ((new FilteredElementCollector(Rooms3DPlugin.Doc, Rooms3DPlugin.Doc.ActiveView.Id)
			       .WhereElementIsNotElementType()
			       .WherePasses(new ElementIdSetFilter(elementIds))
			       .ToElementIds()
			       .Count
			     == 0) ||
			    (Rooms3DPlugin.Doc.ActiveView is View3D))
			{
				// The view is only moved when none of the elements are visible in the active view,
				// or when the active view is 3D.
				Rooms3DPlugin.UiApp.ActiveUIDocument.ShowElements(elementIds);
			}

			// Select elements from the active document
			Rooms3DPlugin.UiApp.ActiveUIDocument.Selection.SetElementIds(elementIds);

			// Activate the document view if needed in order for the selection to be visible
			RevitUtils.ActivateViewWithMouseMiddleClick(Rooms3DPlugin.UiDoc);
			// A redraw is needed so that the new selection appears without the user moving the
			// mouse.
			Rooms3DPlugin.UiDoc.RefreshActiveView();
		}


		// Methods -> Other
		internal static void Create()
		{
			// Event to support our panel commands
			_selectElementsEvent = ExternalEvent.Create(new SelectElementsEventHandler());
		}

		internal static void InvokeCommand()
		{
			// Invoke our event
			_selectElementsEvent.Raise();
		}
	}
}
