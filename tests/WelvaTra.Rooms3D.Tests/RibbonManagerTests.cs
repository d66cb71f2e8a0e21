/*
 * Tests that RibbonManager.MoveRibbonPanel moves a panel from one ribbon tab to another. It works
 * on the static ComponentManager.Ribbon, which the stub's UIControlledApplication also writes to.
 */
using System;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using WelvaTra.Revit.Rooms3D;
using Xunit;

namespace WelvaTra.Rooms3D.Tests
{
    public class RibbonManagerTests
    {
        /// <summary>
        /// Reads the titles straight from the ribbon, in order, so the checks see what each tab
        /// actually holds.
        /// </summary>
        private static string[] PanelTitles(string tabId) =>
            ComponentManager.Ribbon.Tabs.Single(t => t.Id == tabId).Panels.Select(t => t.Source.Title).ToArray();

        [Fact]
        public void MovedPanelLeavesItsTabForTheNewOneWhichIsMadeWhenMissing()
        {
            // The ribbon is static and shared across tests, so it is cleared first. Otherwise a
            // tab left over from an earlier test would make CreateRibbonTab throw.
            ComponentManager.Ribbon.Tabs.Clear();
            var app = new UIControlledApplication(new AddInId(Guid.NewGuid()), new ControlledApplication());
            app.CreateRibbonTab("3D Rooms");
            app.CreateRibbonTab("WelvaTra");
            app.CreateRibbonPanel("3D Rooms", "3D Rooms");
            app.CreateRibbonPanel("WelvaTra", "Other");

            RibbonManager.MoveRibbonPanel(app, "3D Rooms", "WelvaTra", "3D Rooms");
            Assert.Empty(PanelTitles("3D Rooms"));
            Assert.Equal(new[] { "Other", "3D Rooms" }, PanelTitles("WelvaTra"));

            // Add-Ins does not exist yet, so the move has to create it.
            RibbonManager.MoveRibbonPanel(app, "WelvaTra", "Add-Ins", "3D Rooms");
            Assert.Equal(new[] { "Other" }, PanelTitles("WelvaTra"));
            Assert.Equal(new[] { "3D Rooms" }, PanelTitles("Add-Ins"));
        }
    }
}
