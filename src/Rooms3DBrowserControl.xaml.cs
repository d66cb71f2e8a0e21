/*
 * Code-behind for a browser panel that lists rooms and spaces in two data grids bound to the
 * plugin's shared view model. When the grid selection changes, the selected items become a set of
 * (Id, LinkId) pairs, and the highlight command runs only if that set differs from the last one
 * sent. When the filter text changes, each row's TextBlocks are rebuilt so that matching
 * substrings get a yellow background. Toolbar buttons reload data, open the colour scheme dialog
 * or show the settings form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridRow = System.Windows.Controls.DataGridRow;

namespace WelvaTra.Revit.Rooms3D
{
    /// <summary>
    /// Interaction logic for Rooms3DBrowserControl.xaml
    /// </summary>
    public partial class Rooms3DBrowserControl
    {
        private Rooms3DBrowserViewModel _viewModel;
        /// <summary>
        /// The (Id, LinkId) pairs last sent to the highlight command. It is compared with each new
        /// selection to skip repeat highlights, and it is set to null after a reload.
        /// </summary>
        private HashSet<Tuple<int, int>> _selectedElementIds = new HashSet<Tuple<int, int>>();

        public Rooms3DBrowserControl()
        {
            InitializeComponent();

            _viewModel = Rooms3DPlugin.BrowserViewModel;
            DataContext = _viewModel;

            // Each filter change re-runs text highlighting on both grids.
            Rooms3DPlugin.BrowserViewModel.FilterStringChanged += OnFilterStringChanged;

            // Make DataGridRow select when right clicked
            EventManager.RegisterClassHandler(typeof(DataGridRow), PreviewMouseRightButtonDownEvent,
                new RoutedEventHandler(DataGridRow_PreviewMouseRightButtonDownEvent));
        }

        private void Rooms3DBrowserControl_OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The class handler sends every DataGridRow's right-click here. The row is selected before
        /// its context menu opens, so menu commands act on that row.
        /// </summary>
        private void DataGridRow_PreviewMouseRightButtonDownEvent(object sender, RoutedEventArgs e)
        {
            if (sender is DataGridRow gridRow)
            {
                gridRow.IsSelected = true;
            }
        }

        private void ButtonBase_OnClick_ReloadData(object sender, RoutedEventArgs e)
        {
            _viewModel.LoadData();
        }

        private void ButtonBase_OnClick_ShowColorSchemes(object sender, RoutedEventArgs e)
        {
            OpenEditColorSchemeDialogEventHandler.InvokeCommand();
        }

        private void ButtonBase_OnClick_ShowSettings(object sender, RoutedEventArgs e)
        {
            Common.ShowSettingsForm(
                WelvaTra.Shared.Revit.WindowHandle.GetMainWindowHandle(Rooms3DPlugin.UiApp));
        }

        private void DataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click is ignored while data loads or when no ItemBase row is selected.
            // Otherwise only the selected item is highlighted.
            if (_viewModel == null || _viewModel.IsLoadingData) return;

            var dataGrid = sender as DataGrid;
            var item = dataGrid?.SelectedItem as ItemBase;
            if (item == null) return;

            HighlightElementsEventHandler.InvokeCommand(new List<ItemBase>() { item }, true);
        }

        private void DataGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection events raised while the grids are being filled are ignored.
            if (_viewModel.IsLoadingData) return;
            var items = _viewModel.GetSelectedItems(false, false);

            var ids = items.Select(t => new Tuple<int, int>(t.Id, t.LinkId))
                .ToHashSet();

            // A null set counts as empty. After a reload, any non-empty selection therefore
            // differs and is highlighted again, while an empty selection still returns early.
            var currentIds = _selectedElementIds ?? new HashSet<Tuple<int, int>>();
            // Reselecting the same rows, for example {(5,0)} against {(5,0)}, returns here without
            // highlighting or updating the context menu flags.
            if (ids.SetEquals(currentIds)) return;

            _selectedElementIds = ids;

            HighlightElementsEventHandler.InvokeCommand(items, true);

            // The zoom and select menu entries are shown only when at least one item is selected.
            var showContextMenuItems = items.Count != 0;
            _viewModel.ShowZoomContextMenuItem = showContextMenuItems;
            _viewModel.ShowSelectContextMenuItem = showContextMenuItems;
        }

        private void DataGrid_OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            if (!(sender is DataGrid grid)) return;

            // Workaround column size is changed to 0 when column header is sorted and column width is auto
            foreach (var column in grid.Columns)
            {
                if (column.Width != DataGridLength.Auto) continue;

                // Setting the width to 0 and then back to Auto makes the grid measure auto-sized
                // columns again after the binding updates.
                column.Width = 0;
                column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            }

            grid.UpdateLayout();
        }

        private void OnFilterStringChanged(object sender, string e)
        {
            // The filter is escaped so it matches literally. The capturing group makes Regex.Split
            // keep the matches: with filter "of", "Office" splits into "", "Of", "fice".
            Regex regex = new Regex("(" + Regex.Escape(_viewModel.FilterString ?? string.Empty) + ")", RegexOptions.IgnoreCase);

            FindDataGridItem(DataGridRooms, regex);
            FindDataGridItem(DataGridSpaces, regex);
        }

        private void FindDataGridItem(DependencyObject obj, Regex regex)
        {
            if (obj == null) return;
            // Walks the whole visual tree depth-first. When the node is a row, its text is
            // highlighted and the walk continues into its children.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                if (obj is DataGridRow row)
                {
                    HighlightText(row, regex);
                }

                FindDataGridItem(VisualTreeHelper.GetChild(obj, i), regex);
            }
        }

        private void HighlightText(object element, Regex regex)
        {
            if (element == null) return;

            if (element is TextBlock textBlock)
            {
                // An empty filter replaces the inlines with the plain text, which removes earlier
                // highlight runs.
                if (string.IsNullOrEmpty(_viewModel?.FilterString))
                {
                    var text = textBlock.Text;

                    textBlock.Inlines.Clear();
                    textBlock.Inlines.Add(text);
                    return;
                }

                // Split works on Text as a whole, so any earlier highlight Runs are rebuilt from
                // scratch rather than stacked.
                var parenthesizedSplit = regex.Split(textBlock.Text);
                textBlock.Inlines.Clear();

                foreach (var str in parenthesizedSplit)
                {
                    // Each piece is matched again: captured pieces match and get the yellow Run,
                    // while the text between matches does not.
                    if (regex.Match(str).Success)
                    {
                        var highlightText = new Run(str) { Background = Brushes.Yellow };
                        textBlock.Inlines.Add(highlightText);
                    }
                    else
                    {
                        textBlock.Inlines.Add(str);
                    }
                }

                textBlock.InvalidateVisual();
            }
            else if (element is DependencyObject dependencyObject)
            {
                // Elements that are not TextBlocks are searched through their visual children
                // until TextBlocks are reached.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
                {
                    HighlightText(VisualTreeHelper.GetChild(dependencyObject, i), regex);
                }
            }
        }

        public void OnAfterDataLoaded()
        {
            _selectedElementIds = null;
            // Calls the selection handler with null arguments, which it does not read. Because the
            // stored set is now null, the current selection is highlighted again.
            DataGrid_OnSelectionChanged(null, null);
        }
    }
}
