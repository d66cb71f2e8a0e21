/*
 * Registers a Revit dynamic updater that fires when linked model instances change, so the 3D Rooms
 * browser can reload. The static wrappers pass the stored id to the base class helpers, which do
 * nothing while the id is still null.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace WelvaTra.Revit.Rooms3D
{
	public class Rooms3DLinkUpdater : UpdaterBase, IUpdater
	{
		/// <summary>
		/// Combined with the add-in id to form this updater's registry id.
		/// </summary>
		private static readonly Guid UpdaterGuid = new Guid("B996808F-21B1-414F-8AE6-CFC72EBD1E22");
		private static UpdaterId _updaterId;

		private static readonly List<BuiltInCategory> MonitoredCategories = new List<BuiltInCategory>()
		{
			BuiltInCategory.OST_RvtLinks
		};
		public UpdaterId GetUpdaterId()
		{
			return _updaterId;
		}

		public string GetUpdaterName()
		{
			return "3D Rooms Link updater";
		}

		internal static void Register(AddInId addinId)
		{
			// UnRegister does not clear this field, so any later Register call also returns here.
			if (_updaterId != null)
				return;

			_updaterId = new UpdaterId(addinId, UpdaterGuid);
			Register(new Rooms3DLinkUpdater(), MonitoredCategories);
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
