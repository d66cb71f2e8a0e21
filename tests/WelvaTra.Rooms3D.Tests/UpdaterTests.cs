/*
 * Registers the three room updaters under a fresh add-in id, checks that the Revit updater
 * registry lists each one as registered and optional, then unregisters them and checks that none
 * is still registered.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using WelvaTra.Revit.Rooms3D;
using Xunit;

namespace WelvaTra.Rooms3D.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void UpdatersRegisterAsOptionalAndUnregister()
        {
            var addInId = new AddInId(Guid.NewGuid());
            Rooms3DUpdater.Register(addInId);
            Rooms3DLinkUpdater.Register(addInId);
            Rooms3DSchemeUpdater.Register(addInId);
            // The ids come from new instances, so the checks rely on each updater reporting the
            // same id that its Register call used.
            var ids = new IUpdater[] { new Rooms3DUpdater(), new Rooms3DLinkUpdater(), new Rooms3DSchemeUpdater() }
                .Select(t => t.GetUpdaterId()).ToList();

            Assert.All(ids, id => Assert.True(UpdaterRegistry.IsUpdaterRegistered(id) && UpdaterRegistry.GetIsUpdaterOptional(id)));

            Rooms3DUpdater.UnRegister();
            Rooms3DLinkUpdater.UnRegister();
            Rooms3DSchemeUpdater.UnRegister();
            Assert.All(ids, id => Assert.False(UpdaterRegistry.IsUpdaterRegistered(id)));
        }
    }
}
