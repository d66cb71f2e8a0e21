/*
 * Holds the behaviour shared by the rooms updaters: Revit reads their description and change
 * priority from here, and Execute reloads the browser data after a change. The static helpers
 * register an updater with a category trigger and wrap enable, disable and unregister so that a
 * null id is ignored.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace WelvaTra.Revit.Rooms3D
{
	public abstract class UpdaterBase
	{
		public string GetAdditionalInformation()
		{
			return "Automatically reloads the content of the 3D Rooms Browser";
		}

		public ChangePriority GetChangePriority()
		{
			return ChangePriority.Views;
		}

		public virtual void Execute(UpdaterData data)
		{
			// Both cheap checks come before reading the change sets, so a disabled setting or
			// hidden palette never causes a reload.
			if (!Rooms3DPlugin.BrowserViewModel.SettingsAutoUpdate) return;
			if (!PaletteManager.IsBrowserPaletteVisible) return;

			var document = data?.GetDocument();

			if (document == null) return;

			var addedIds = data.GetAddedElementIds();
			var modifiedIds = data.GetModifiedElementIds();
			var deletedIds = data.GetDeletedElementIds();

			// With no added, modified or deleted elements there is nothing to refresh.
			if (addedIds.Count == 0 && modifiedIds.Count == 0 && deletedIds.Count == 0)
			{
				return;
			}

			// Reloads all browser data rather than only the changed ids.
			Rooms3DPlugin.BrowserViewModel.LoadData();
		}

		protected static void Register(IUpdater updater, List<BuiltInCategory> categories)
		{
			// Registered as optional, so a model opened without the add-in raises no missing-updater warning.
			UpdaterRegistry.RegisterUpdater(updater, true);
			// Reads the id back from the updater, so the derived class must set it before calling,
			// as each Register does.
			UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), new ElementMulticategoryFilter(categories), Element.GetChangeTypeAny());
		}

		protected static void UnRegister(UpdaterId updaterId)
		{
			if (updaterId != null)
				UpdaterRegistry.UnregisterUpdater(updaterId);
		}

		protected static void Enable(UpdaterId updaterId)
		{
			if (updaterId != null)
				UpdaterRegistry.EnableUpdater(updaterId);
		}

		protected static void Disable(UpdaterId updaterId)
		{
			if (updaterId != null)
				UpdaterRegistry.DisableUpdater(updaterId);
		}
	}


}
