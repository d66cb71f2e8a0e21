/*
 * Registers a Revit dynamic updater that fires when colour fill schemes change, so the 3D Rooms
 * browser can reload. Register must run first: it stores the id that UnRegister, Enable and
 * Disable pass on, and those skip a null id.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace WelvaTra.Revit.Rooms3D
{
	public class Rooms3DSchemeUpdater : UpdaterBase, IUpdater
	{
		/// <summary>
		/// Combined with the add-in id to form this updater's registry id.
		/// </summary>
		private static readonly Guid UpdaterGuid = new Guid("5924AAA2-F1FB-4DE3-A955-C688218C1061");
		private static UpdaterId _updaterId;

		private static readonly List<BuiltInCategory> MonitoredCategories = new List<BuiltInCategory>()
		{
			BuiltInCategory.OST_ColorFillSchema
		};

		public UpdaterId GetUpdaterId()
		{
			return _updaterId;
		}

		public string GetUpdaterName()
		{
			return "3D Rooms Scheme updater";
		}

		internal static void Register(AddInId addinId)
		{
			// Repeated calls return early, so the updater and its trigger are added once per
			// process.
			if (_updaterId != null)
				return;

			_updaterId = new UpdaterId(addinId, UpdaterGuid);
			Register(new Rooms3DSchemeUpdater(), MonitoredCategories);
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
