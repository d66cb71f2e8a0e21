/*
 * Registers a Revit dynamic updater that watches the categories listed below, so the 3D Rooms
 * browser can reload after they change. The id is stored by Register and read by the other static
 * wrappers and by GetUpdaterId, so Register has to come first.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace WelvaTra.Revit.Rooms3D
{
    public class Rooms3DUpdater : UpdaterBase, IUpdater
	{
		private static readonly Guid UpdaterGuid = new Guid("8386E62C-6FE5-4CC4-9C3A-365CB8B691AB");
		private static UpdaterId _updaterId;

		/// <summary>
		/// Any add, change or delete of an element in one of these categories triggers Execute.
		/// </summary>
		private static readonly List<BuiltInCategory> MonitoredCategories = new List<BuiltInCategory>()
		{
			BuiltInCategory.OST_Rooms,
			BuiltInCategory.OST_Areas,
			BuiltInCategory.OST_HVAC_Zones,
			BuiltInCategory.OST_MEPSpaces,
			BuiltInCategory.OST_CaseworkHiddenLines
		};

		public UpdaterId GetUpdaterId()
		{
			return _updaterId;
		}

		public string GetUpdaterName()
		{
			return "3D Rooms Element updater";
		}

		internal static void Register(AddInId addinId)
		{
			// Repeated calls return early, so the updater and its trigger are added once per
			// process; UnRegister leaves the field set.
			if (_updaterId != null)
				return;

			_updaterId = new UpdaterId(addinId, UpdaterGuid);
			Register(new Rooms3DUpdater(), MonitoredCategories);
		}

		internal static void UnRegister()
		{
			UnRegister(_updaterId);
		}

		internal static void Enable()
		{
			Enable(_updaterId);
		}

		internal static void Disable()
		{
			Disable(_updaterId);
		}
	}
}
