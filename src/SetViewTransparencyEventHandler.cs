/*
 * Applies the transparency settings to the active 3D view in one transaction. Without the
 * temporary-view setting, the view's display model gets the stored level, or 0 when transparency
 * is off, and edged shading or realistic styles switch to their edgeless forms. With it, a view
 * template of a fixed name is found or created from the active view, given the same changes and
 * applied as temporary view properties, while turning transparency off only removes that temporary
 * mode. Nothing happens without an open document or when the active view is not 3D.
 */
#region Namespaces

using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

#endregion

namespace WelvaTra.Revit.Rooms3D
{
	internal class SetViewTransparencyEventHandler : ExternalEventHandlerBase
	{
		// Static objects
		private static ExternalEvent _setViewTransparencyEvent;


		// Methods -> Override from ExternalEventHandlerBase
		public override string GetName()
		{
			return GetType()
			   .Name;
		}


		// Methods -> Override from IExternalEventHandler
		public override void Execute(UIApplication uiApp)
		{
			// Get current document and check if it's null
			UIDocument uiDoc = uiApp.ActiveUIDocument;
			if (uiDoc?.Document is null)
			{
				return;
			}

			// Get current view3D and check if it's null
			Document document = uiDoc.Document;
			// Any view that is not a 3D view ends the handler before a transaction starts.
			if (document.ActiveView is not View3D activeView)
			{
				return;
			}

			// Set transparency in view 3D
			using (Transaction trans = new Transaction(document, "Set Transparency"))
			{
				trans.Start();

				bool useTempView = Properties.Settings.Default.SettingsUseTemporaryView;
				bool applyTransparency = Properties.Settings.Default.SettingsApplyTransparency;
				uint transparencyLevel = Properties.Settings.Default.SettingsTransparencyLevel;

				if (!useTempView)
				{
					try
					{
						ViewDisplayModel displayModel = activeView.GetViewDisplayModel();
						// Transparency off sets the level to 0, so a later run with the setting
						// off clears an earlier value.
						displayModel.Transparency = applyTransparency ? (int)transparencyLevel : 0;

						// Change display style to one without edges
						if (activeView.CanModifyDisplayStyle())
						{
							if (activeView.DisplayStyle == DisplayStyle.ShadingWithEdges)
							{
								activeView.DisplayStyle = DisplayStyle.Shading;
							}
							else if (activeView.DisplayStyle == DisplayStyle.RealisticWithEdges)
							{
								activeView.DisplayStyle = DisplayStyle.Realistic;
							}
						}

						activeView.SetViewDisplayModel(displayModel);
					}
					catch { }
				}
				else
				{
					// Errors here are swallowed, and the transaction still commits whatever
					// succeeded before them.
					try
					{
						const string viewTemplateName = "3D Rooms Temporary View";

						// Looking the template up by name lets later runs reuse the one made the
						// first time instead of creating another.
						View viewTemplate = new FilteredElementCollector(document)
						   .OfCategory(BuiltInCategory.OST_Views)
						   .OfType<View>()
						   .FirstOrDefault(t => (t.Name == viewTemplateName));

						if (viewTemplate is null)
						{
							viewTemplate = document.ActiveView.CreateViewTemplate();
							viewTemplate.Name = viewTemplateName;
						}

						if (applyTransparency)
						{
							ViewDisplayModel displayModel = viewTemplate.GetViewDisplayModel();
							displayModel.Transparency = (int)transparencyLevel;

							// Change display style to one without edges
							if (viewTemplate.CanModifyDisplayStyle())
							{
								if (viewTemplate.DisplayStyle == DisplayStyle.ShadingWithEdges)
								{
									viewTemplate.DisplayStyle = DisplayStyle.Shading;
								}
								else if (viewTemplate.DisplayStyle == DisplayStyle.RealisticWithEdges)
								{
									viewTemplate.DisplayStyle = DisplayStyle.Realistic;
								}
							}

							viewTemplate.SetViewDisplayModel(displayModel);
							activeView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryViewProperties);
							activeView.EnableTemporaryViewPropertiesMode(viewTemplate.Id);
						}
						else
						{
							activeView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryViewProperties);
						}
					}
					catch { }
				}

				trans.Commit();
			}
		}


		// Methods -> Other
		internal static void Create()
		{
			// Event to apply transparency to view 3D
			_setViewTransparencyEvent = ExternalEvent.Create(new SetViewTransparencyEventHandler());
		}

		/// <summary>
		/// Create must have run first, otherwise the static event field is null when Raise is
		/// called.
		/// </summary>
		internal static void InvokeCommand()
		{
			// Invoke our event
			_setViewTransparencyEvent.Raise();
		}
	}
}
