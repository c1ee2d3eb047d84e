/*
 * Shows a bound value as a check box. GenerateElement makes an unbound box, and BindElement later
 * binds its IsChecked when the cell's content is a CheckBox.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ILOG.Controls.Gantt {
	public class TreeTableCheckBoxColumn : TreeTableBoundColumn {
		protected internal override FrameworkElement GenerateElement(object data) {
			return new CheckBox() {
				Margin = new Thickness(4.0),
				HorizontalAlignment = HorizontalAlignment
			};
		}

		protected override void BindElement(TreeTableCell cell, Binding binding) {
			CheckBox element = cell.Content as CheckBox;
			if (element != null) {
				element.SetBinding(CheckBox.IsCheckedProperty, binding);
			}
		}
	}
}
