/*
 * Shows a bound value as text in a TextBlock and edits it in a borderless, transparent TextBox.
 * That box's template is parsed once by the static field initializer from an embedded XAML
 * resource. Editing is offered only while Binding is set, and the edit box binds Binding directly
 * instead of the group-aware display binding.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace ILOG.Controls.Gantt {
	public class TreeTableTextColumn : TreeTableBoundColumn {
		private static ControlTemplate _textBoxTemplate = InitializeTextBoxTemplate();

		private static ControlTemplate InitializeTextBoxTemplate() {
			Stream s = typeof(TreeTableColumn).Assembly.GetManifestResourceStream("ILOG.Controls.Gantt.TreeTableColumn.xaml");
			string d = null;
			if (s != null) {
				d = new StreamReader(s).ReadToEnd();
				s.Close();
			}
			return XamlReader.Parse(d) as ControlTemplate;
		}

		#region Implementations
		protected internal override void CancelEdit(FrameworkElement element, object previousValue) {
			TextBox box = element as TextBox;
			// A previous value that isn't a string clears the text.
			if (box != null)
				box.Text = previousValue as string;
		}

		protected internal override FrameworkElement GenerateElement(object data) {
			return new TextBlock() {
				Margin = new Thickness(4.0),
				HorizontalAlignment = HorizontalAlignment
			};
		}

		public override bool SupportsEditing {
			get { return Binding != null; }
		}

		protected internal override FrameworkElement GenerateEditingElement(object data) {
			TextBox result = new TextBox() {
				Template = _textBoxTemplate,
				Background = new SolidColorBrush(Colors.Transparent),
				BorderThickness = new Thickness(0),
				BorderBrush = null,
				HorizontalAlignment = this.HorizontalAlignment
			};
			if(Binding != null)
				result.SetBinding(TextBox.TextProperty, Binding);

			return result;
		}

		/// <summary>
		/// Returns the text to restore on cancel. F2 puts the caret at the end. Any other key
		/// replaces the text with the key's character, or else its name, so Key.A gives "A" and
		/// Key.NumPad1 gives "1", and puts the caret after it. A non-key trigger selects all the
		/// text.
		/// </summary>
		protected internal override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs) {
			TextBox box = editingElement as TextBox;
			if (box == null)
				return String.Empty;

			string text = box.Text;
			int length = text.Length;

			KeyEventArgs keyArgs = editingEventArgs as KeyEventArgs;
			if (keyArgs != null) {
				if (keyArgs.Key == Key.F2) {
					box.Select(length, length);
				} else {
					Key key = keyArgs.Key;
					// Space maps to a single blank character.
					box.Text = key >= Key.D0 && key <= Key.D9 ? ((char)('0' + (key - Key.D0))).ToString()
						: key >= Key.NumPad0 && key <= Key.NumPad9 ? ((char)('0' + (key - Key.NumPad0))).ToString()
						: key == Key.Space ? " " : key.ToString();
					box.Select(box.Text.Length, 0);
				}
			} else {
				box.Select(0, length);
			}
			return text;
		}
		#endregion

		/// <summary>
		/// Binds the TextBlock's Text only when the cell's content is a TextBlock.
		/// </summary>
		protected override void BindElement(TreeTableCell cell, Binding binding) {
			TextBlock block = cell.Content as TextBlock;
			if (block != null) {
				block.SetBinding(TextBlock.TextProperty, binding);
			}
		}
	}
}
