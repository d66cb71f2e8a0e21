/*
 * Keeps a bindable copy of the grid's multi-selection: each selection change runs the base
 * handling, then replaces SelectedItemsList with a new collection of the selected rows as
 * ItemBase.
 */
#region Namespaces

using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace WelvaTra.Revit.Rooms3D
{
	public class DataGridEx : DataGrid
	{
		// Methods -> Constructor
		public DataGridEx()
		{
		}


		// Properties -> DependencyProperty
		public static readonly DependencyProperty SelectedItemsListProperty =
			DependencyProperty.Register("SelectedItemsList",
										typeof(ObservableCollection<ItemBase>),
										typeof(DataGridEx));


		// Properties -> Public
		public ObservableCollection<ItemBase> SelectedItemsList
		{
			get =>
				(ObservableCollection<ItemBase>)GetValue(SelectedItemsListProperty);
			set =>
				SetValue(SelectedItemsListProperty, value);
		}


		// Methods -> Override from Selector
		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);
			// A new collection is assigned so that bindings see a change, and a selected row that
			// isn't an ItemBase makes Cast throw.
			SelectedItemsList = new ObservableCollection<ItemBase>(SelectedItems.Cast<ItemBase>());
		}
	}
}
