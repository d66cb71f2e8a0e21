/*
 * Builds the add-in's ribbon panel at startup and can later move it to another tab.
 * CreateRibbonPanel picks the tab from settings, falling back to a resource name. It then uses
 * either Revit's built-in Add-Ins tab or a custom tab, and adds the palette, settings and about
 * buttons, each bound to a command class in this assembly and to a local help page.
 * MoveRibbonPanel works on the Autodesk.Windows ribbon directly and finds the panel by the title
 * CreateRibbonPanel sets, so both must agree on that title.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.UI;
using WelvaTra.Revit.Rooms3D.Properties;
using WelvaTra.Shared.Revit;

namespace WelvaTra.Revit.Rooms3D
{
    internal static class RibbonManager
    {
        internal static void CreateRibbonPanel(UIControlledApplication app)
        {
            // Tab name from the settings
            var ribbonTab = Settings.Default.RibbonTab;
            // An empty or missing setting falls back to the tab name from resources.
            if (string.IsNullOrEmpty(ribbonTab))
            {
                ribbonTab = Resources.Ribbon_TabName;
            }

            var nameSpace = typeof(RibbonManager).Namespace;
            var assemblyPath = Assembly.GetExecutingAssembly().Location;
            // The help page path is built next to the add-in assembly and is shared by all three
            // buttons' F1 help.
            var helpHtmlFile = Path.Combine(Path.GetDirectoryName(assemblyPath), "WelvaTra.Rooms3D.html");

            RibbonPanel ribbonPanel;

            //Add-Ins - Ribbon built-in
            var addInsTab = Autodesk.Windows.ComponentManager.Ribbon.Tabs.FirstOrDefault(t => t.Id == "Add-Ins");

            // The tab name is the id of the Add-Ins tab
            if (addInsTab != null && addInsTab.Id.EqualsIgnoreCase(ribbonTab))
            {
                // Create the panel in the existing tab, assuming its name is the tab id
                ribbonPanel = app.GetRibbonPanels().Find(t => t.Name == ribbonTab) ?? app.CreateRibbonPanel(Resources.Ribbon_PanelName);
                // The title is set afterwards so a reused panel also shows the resource panel
                // name, which MoveRibbonPanel searches for.
                ribbonPanel.Title = Resources.Ribbon_PanelName;
            }
            else
            {
                // Create a new tab
                try
                {
                    // Revit throws when a tab with this name already exists, for example on a
                    // repeated call; the exception is swallowed so the existing tab is reused.
                    app.CreateRibbonTab(ribbonTab);
                }
                catch (Exception)
                {
                }

                // Reuses a panel in the tab whose name equals the tab name, otherwise creates one
                // named after the resource panel name.
                ribbonPanel = app.GetRibbonPanels(ribbonTab).Find(t => t.Name == ribbonTab) ?? app.CreateRibbonPanel(ribbonTab, Resources.Ribbon_PanelName);
                // Overwrite the title shown on the panel
                ribbonPanel.Title = Resources.Ribbon_PanelName;
            }

            var paletteImage16x16 = Resources.cubes_16x16.ToBitmapImage();
            var paletteImage32x32 = Resources.cubes_32x32.ToBitmapImage();

            // The button id is prefixed with the namespace so it stays unique; Revit loads the
            // command by its full class name from this assembly path.
            PushButtonData pBtnShowRooms3DPalette = new PushButtonData(nameSpace + "_ShowRooms3DPaletteCommand",
                Resources.Ribbon_CommandName_Rooms3D, assemblyPath, typeof(ShowRooms3DPaletteCommand).FullName)
            {
                Image = paletteImage16x16,
                LargeImage = paletteImage32x32,
                ToolTip = Resources.Ribbon_CommandTooltip_Rooms3D,
                ToolTipImage = paletteImage32x32,
            };
            ribbonPanel.AddItem(pBtnShowRooms3DPalette).SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, helpHtmlFile));

            // Separates the palette button from the settings and about buttons.
            ribbonPanel.AddSeparator();

            var settingsImage16x16 = Resources.Technology_16x16.ToBitmapImage();
            var settingsImage32x32 = Resources.Technology_32x32.ToBitmapImage();

            PushButtonData pBtnShowSettings = new PushButtonData(nameSpace + "_SettingsCommand",
                Resources.Ribbon_CommandName_Settings, assemblyPath, typeof(SettingsCommand).FullName)
            {
                Image = settingsImage16x16,
                LargeImage = settingsImage32x32,
                ToolTip = Resources.Ribbon_CommandTooltip_Settings,
                ToolTipImage = settingsImage32x32,
            };
            ribbonPanel.AddItem(pBtnShowSettings).SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, helpHtmlFile));

            var aboutImage16x16 = Resources.Info_16x16.ToBitmapImage();
            var aboutImage32x32 = Resources.Info_32x32.ToBitmapImage();

            PushButtonData pBtnShowAbout = new PushButtonData(nameSpace + "_AboutCommand",
                Resources.Ribbon_CommandName_About, assemblyPath, typeof(AboutCommand).FullName)
            {
                Image = aboutImage16x16,
                LargeImage = aboutImage32x32,
                ToolTip = Resources.Ribbon_CommandTooltip_About,
                ToolTipImage = aboutImage32x32,
            };
            ribbonPanel.AddItem(pBtnShowAbout).SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, helpHtmlFile));
        }

        /// <summary>
        /// Moves the add-in's panel, found by its title, to another tab, which is made when it is
        /// missing, so a changed ribbon tab setting shows at once.
        /// </summary>
        internal static void MoveRibbonPanel(UIControlledApplication app, string fromTab, string toTab, string panelName)
        {
            var tabs = Autodesk.Windows.ComponentManager.Ribbon.Tabs;
            var sourceTab = tabs.FirstOrDefault(t => t.Id == fromTab);
            var panel = sourceTab?.Panels.FirstOrDefault(t => t.Source?.Title == panelName);
            // Nothing happens when the source tab or a panel with that title is missing.
            if (panel == null) return;

            var targetTab = tabs.FirstOrDefault(t => t.Id == toTab);
            if (targetTab == null)
            {
                app.CreateRibbonTab(toTab);
                // First throws if the tab just created does not appear in the ribbon's tab
                // collection.
                targetTab = tabs.First(t => t.Id == toTab);
            }

            // The same panel object is detached and reattached, so its buttons move with it
            // without being rebuilt.
            sourceTab.Panels.Remove(panel);
            targetTab.Panels.Add(panel);
        }
    }
}
