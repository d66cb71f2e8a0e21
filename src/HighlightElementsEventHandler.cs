#region Namespaces

using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using WelvaTra.Shared.Revit;

#endregion

namespace WelvaTra.Revit.Rooms3D
{
	/// <summary>
	/// Handler for a Revit external event that draws temporary highlights for the items passed to
	/// InvokeCommand; state is static, so only the latest request is kept.
	/// </summary>
	internal class HighlightElementsEventHandler : ExternalEventHandlerBase
	{
		// Static objects
		private static ExternalEvent _highlightElementsEvent;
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
			// Clear all highlighted elements in the document
			DirectContext3D.RemoveHighlights();

			// Get current document and check if it's null
			UIDocument uiDoc = uiApp.ActiveUIDocument;
			if (uiDoc?.Document is null)
			{
				// The items are dropped even when nothing is drawn, so a stale list is never
				// reused by a later raise.
				_items?.Clear();
				_items = null;
				return;
			}

			// Reload our color schemes
			ColorSchemeSettings.Reload();

			// Highlight elements temporarily
			Dictionary<Element, RevitLinkInstance> elements = _items?.ToDictionarySafe(t => t.Element, t => t.LinkInstance);
			// The 1.005 scale draws the highlight slightly larger than the element, so it is not
			// hidden inside the element's own faces.
			DirectContext3D.HighlightElements(uiDoc, elements, XYZ.Zero, 1.005);

			// Dispose our highlight items
			_items?.Clear();
			// The list is released after each run; a later raise without a new InvokeCommand
			// highlights nothing.
			_items = null;
		}


		// Methods -> Other
		internal static void Create()
		{
			// Event to apply temporary highlights to selected elements from our Rooms3DPanel
			_highlightElementsEvent = ExternalEvent.Create(new HighlightElementsEventHandler());
		}

		/// <summary>
		/// The items are stored before the event is raised because Execute runs later on Revit's
		/// API thread and reads only the static field.
		/// </summary>
		internal static void InvokeCommand(List<ItemBase> items, bool checkIfAuthenticated = true)
		{
			// Set our items to be processed by the event
			_items = items;

			// Terminate previously running invocation to give way to the current one
			TerminateRunningInvocation();

			// Check if email and license key are ok
			if ((items is not null) && (items.Count > 0))
			{
				if (checkIfAuthenticated)
				{
					Rooms3DPlugin.GetIsAuthenticated(true);
				}
			}

			// Invoke our event
			_highlightElementsEvent.Raise();
		}
	}
}
