/*
 * Tests SetViewTransparencyEventHandler by setting the plugin's settings and then calling Execute.
 * Transparency and display style end up either on the active 3D view itself or, in temporary view
 * mode, on a view template applied as the view's temporary properties. Settings.Default is shared,
 * so each Run overwrites the values the handler reads.
 */
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using WelvaTra.Revit.Rooms3D;
using WelvaTra.Revit.Rooms3D.Properties;
using Xunit;

namespace WelvaTra.Rooms3D.Tests
{
    public class SetViewTransparencyTests
    {
        private const string TemplateName = "3D Rooms Temporary View";

        private static UIApplication Open(View view) =>
            new UIApplication(new Application()) { ActiveUIDocument = new UIDocument(view.Document) { ActiveView = view } };

        private static void Run(UIApplication uiApp, bool useTemporaryView, bool applyTransparency, uint level)
        {
            Settings.Default.SettingsUseTemporaryView = useTemporaryView;
            Settings.Default.SettingsApplyTransparency = applyTransparency;
            Settings.Default.SettingsTransparencyLevel = level;
            new SetViewTransparencyEventHandler().Execute(uiApp);
        }

        [Fact]
        public void TransparencyGoesOnTheActive3DViewOrThroughTheTemporaryViewTemplate()
        {
            var doc = new Document("Model");
            var view = new View3D(doc) { Name = "{3D}", DisplayStyle = DisplayStyle.ShadingWithEdges };
            var uiApp = Open(view);

            Run(uiApp, false, true, 40);
            Assert.Equal(40, view.GetViewDisplayModel().Transparency);
            // Applying transparency 40 also drops the edges, so ShadingWithEdges becomes Shading.
            Assert.Equal(DisplayStyle.Shading, view.DisplayStyle);

            view.DisplayStyle = DisplayStyle.RealisticWithEdges;
            // With transparency off the level goes back to 0, and the edges are still removed, so
            // RealisticWithEdges becomes Realistic.
            Run(uiApp, false, false, 40);
            Assert.Equal(0, view.GetViewDisplayModel().Transparency);
            Assert.Equal(DisplayStyle.Realistic, view.DisplayStyle);

            // The two runs must share one template: Single finds exactly one, holding the later
            // level 60, while the view's own transparency stays 0.
            Run(uiApp, true, true, 70);
            Run(uiApp, true, true, 60);
            var template = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).OfType<View>().Single(t => t.Name == TemplateName);
            Assert.True(template.IsTemplate);
            Assert.Equal(template.Id, view.GetTemporaryViewPropertiesId());
            Assert.Equal(60, template.GetViewDisplayModel().Transparency);
            Assert.Equal(DisplayStyle.Realistic, template.DisplayStyle);
            Assert.Equal(0, view.GetViewDisplayModel().Transparency);

            // Turning transparency off in temporary view mode must switch the view's temporary
            // properties off.
            Run(uiApp, true, false, 60);
            Assert.False(view.IsTemporaryViewPropertiesModeEnabled());

            // A floor plan is not a 3D view, so the handler leaves both its transparency and its
            // display style as they were.
            var plan = new View(doc, ViewType.FloorPlan) { DisplayStyle = DisplayStyle.ShadingWithEdges };
            Run(Open(plan), false, true, 40);
            Assert.Equal(0, plan.GetViewDisplayModel().Transparency);
            Assert.Equal(DisplayStyle.ShadingWithEdges, plan.DisplayStyle);
        }
    }
}
