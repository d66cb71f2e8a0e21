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
	/// Creates a colored mass DirectShape for each item and records the link between item and mass
	/// in extensible storage.
	/// </summary>
	internal class GenerateMassesEventHandler : ExternalEventHandlerBase
	{
		// Static objects
		private static ExternalEvent _generateMassesEvent;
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

			// Get geometry objects
			var geometryObjects = Common.GetGeometryObjects(_items, out _);
			if (geometryObjects.Count == 0)
			{
				return;
			}

			// Get current document
			Document document = Rooms3DPlugin.Doc;
			View activeView = document.ActiveView;

			var elementIds = new List<ElementId>();

			// Generate Masses
			using (Transaction trans = new Transaction(document, "Generate Masses"))
			{
				trans.Start();

				// Get line pattern
				ElementId solidLinePatternId = RevitUtils.GetSolidLinePatternId();

				// Get solid pattern
				ElementId solidPatternId = RevitUtils.GetSolidFillPatternId(document);

				foreach (var geometryObject in geometryObjects)
				{
					try
					{
						// Delete previously existing data
						if (geometryObject.Key.LinkInstance is null)
						{
							Element existingData = ElementDataStorage.GetData(geometryObject.Key.Element);
							if (existingData is not null)
							{
								document.Delete(existingData.Id);
							}
						}
						else
						{
							Element existingData = LinkedElementDataStorage.GetData(geometryObject.Key.LinkInstance, geometryObject.Key.Element);
							if (existingData is not null)
							{
								document.Delete(existingData.Id);
							}
						}


						// Masses are created in the host document even for items that come from a
						// link.
						DirectShape ds = DirectShape.CreateElement(document, new ElementId(BuiltInCategory.OST_Mass));
						ds.SetShape(new List<GeometryObject> { geometryObject.Value });
						elementIds.Add(ds.Id);

						// Place the element with the link's transform, rotation included
						if (geometryObject.Key.LinkInstance is not null)
						{
							ds.SetShape(new List<GeometryObject> { SolidUtils.CreateTransformed((Solid)geometryObject.Value, geometryObject.Key.LinkInstance.GetTotalTransform()) });
						}

						// Set custom mass name
						string massParam = Properties.Settings.Default.MassParameterName;
						if (!string.IsNullOrEmpty(massParam))
						{
							Parameter pMass;
							if (Enum.TryParse(massParam, out BuiltInParameter builtinParameter))
							{
								pMass = ds.get_Parameter(builtinParameter);
							}
							else if (Guid.TryParse(massParam, out Guid guidParameter))
							{
								pMass = ds.get_Parameter(guidParameter);
							}
							else
							{
								pMass = ds.LookupParameter(massParam);
							}

							if (pMass is not null)
							{
								string itemName = Common.GetItemName(geometryObject.Key);
								if (!string.IsNullOrEmpty(itemName))
								{
									try
									{
										// Set can fail on read-only parameters or ones that are
										// not text, and the mass is still kept when it does.
										pMass.Set(itemName); // This can fail
									}
									catch
									{ }
								}
							}
						}


						// Set element color
						var scWithTransparency = ColorSchemeSettings.GetColorForElement(geometryObject.Key.Element);
						// Only RGB is copied from the scheme color; transparency comes from
						// MassTransparencyLevel instead.
						Color color = new Color((byte)scWithTransparency.GetRed(), (byte)scWithTransparency.GetGreen(), (byte)scWithTransparency.GetBlue());
						RevitUtils.OverrideElementColors(activeView,
														 ds,
														 solidLinePatternId,
														 solidPatternId,
														 color,
														 color,
														 (int)Properties.Settings.Default.MassTransparencyLevel);


						// Save our data to an extensible storage
						if (geometryObject.Key.LinkInstance is null)
						{
							// Manage extensible storage
							ElementDataStorage.SaveData(trans, geometryObject.Key.Element, ds);
						}
						else
						{
							// Manage extensible storage
							LinkedElementDataStorage.SaveData(trans, geometryObject.Key.LinkInstance, geometryObject.Key.Element, ds);
						}
					}
					catch (Exception ex)
					{
						TaskDialogEx.ShowError("Error", ex.Message, ex.StackTrace);
					}
				}

				trans.Commit();
			}


			// Show elements
			if (elementIds.Count > 0)
			{
				// Refresh the open views
				Rooms3DPlugin.UiDoc.UpdateAllOpenViews();

				// Check if the category is hidden or if the elements are hidden
				bool visibilityIssue = (activeView.GetCategoryHidden(new ElementId(BuiltInCategory.OST_Mass)) ||
										document.GetElement(elementIds[0]).IsHidden(activeView));
				if (visibilityIssue)
				{
					// Create a task dialog to offer making the masses visible
					const string dialogTitle = "3D Rooms";

					TaskDialog taskDialog = new TaskDialog(dialogTitle);
					taskDialog.TitleAutoPrefix = false;
					taskDialog.MainInstruction = "The Masses have been created, but the Mass category is hidden in the current view.";
					taskDialog.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
					taskDialog.CommonButtons = TaskDialogCommonButtons.Ok;
					taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Make Mass category visible in view");

					TaskDialogResult result = taskDialog.Show();
					if (result == TaskDialogResult.CommandLink1)
					{
						// The visibility change is made in its own transaction because the first
						// one has already been committed.
						using (Transaction trans = new Transaction(document, "Set Mass category visibility"))
						{
							trans.Start();
							activeView.SetCategoryHidden(new ElementId(BuiltInCategory.OST_Mass), false);
							trans.Commit();
						}
					}
				}
			}
		}


		// Methods -> Other
		internal static void Create()
		{
			// Event to support our panel commands
			_generateMassesEvent = ExternalEvent.Create(new GenerateMassesEventHandler());
		}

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
			_generateMassesEvent.Raise();
		}
	}
}
