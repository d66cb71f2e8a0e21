/*
 * Blocks typed text unless the chunk is made only of digits, by marking the preview event handled.
 */
#region Namespaces

using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

#endregion

namespace WelvaTra.Revit.Rooms3D
{
	public class NumericTextBox : TextBox
	{
		// Static objects
		private static readonly Regex Regex = new Regex(@"^\d+$");


		// Methods -> Constructor
		public NumericTextBox()
		{
		}


		// Methods -> Override from UIElement
		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			// So "42" passes, while "4a" or an empty chunk is rejected.
			if (!Regex.IsMatch(e.Text))
			{
				e.Handled = true;
			}

			base.OnPreviewTextInput(e);
		}
	}
}
