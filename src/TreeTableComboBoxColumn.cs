/*
 * Edits a text column's value with a combo box. The list comes from ItemsSource or, when that is
 * null and the row's current value is an enum or bool, from that type's value names, with a
 * converter mapping between the value and its name. Picking an item while the drop-down is open
 * commits the table's edit at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace ILOG.Controls.Gantt {
	public class TreeTableComboBoxColumn : TreeTableTextColumn {
		#region AutoOpenComboBox

		/// <summary>
		/// When true, the drop-down opens as soon as editing starts.
		/// </summary>
		public bool AutoOpenComboBox {
			get;
			set;
		}
		#endregion

		#region ItemTemplate Property

		public DataTemplate ItemTemplate {
			get { return (DataTemplate)GetValue(ItemTemplateProperty); }
			set { SetValue(ItemTemplateProperty, value); }
		}

		public static readonly DependencyProperty ItemTemplateProperty =
			DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(TreeTableComboBoxColumn),
			new PropertyMetadata(null));
		#endregion

		#region ItemsSource Property

		public IEnumerable ItemsSource {
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(TreeTableComboBoxColumn),
			new PropertyMetadata(null));
		#endregion

		#region Implementations

		protected internal override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs) {
			ComboBox box = editingElement as ComboBox;

			if (AutoOpenComboBox) {
				box.IsDropDownOpen = true;
			}

			// The item selected when editing starts is returned as the previous value.
			return box.SelectedItem;
		}

		protected internal override FrameworkElement GenerateEditingElement(object data) {
			ComboBox box = new ComboBox() {
				Margin = new Thickness(2.0, 0, 2.0, 0),
				ItemTemplate = ItemTemplate,
				HorizontalContentAlignment = HorizontalAlignment
			};
			Binding binding = GetDisplayBinding(data);

			if (ItemsSource != null)
				box.ItemsSource = ItemsSource;
			else {
				object value = BindingControl.GetValue(data, binding);
				// Standard values are used only when the current value is non-null, so a null
				// value leaves the box with no items. The binding is rebuilt with only its Path
				// and Mode plus EnumConverter, because the items are strings. For example, an enum
				// member Red shows as "Red", and picking "False" converts back to false.
				if (value != null && HasStandardValues(value.GetType())) {
					box.ItemsSource = GetStandardValues(value.GetType());
					binding = new Binding() {
						Path = binding.Path,
						Mode = binding.Mode,
						Converter = new EnumConverter()
					};
				}
			}
			box.SetBinding(Selector.SelectedItemProperty, binding);
			box.SelectionChanged += new SelectionChangedEventHandler(box_SelectionChanged);

			return box;
		}

		private void box_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			ComboBox box = sender as ComboBox;
			// Selection changes made while the drop-down is closed don't commit the edit.
			if (box.IsDropDownOpen) {
				Table.CommitEdit();
			}
		}

		private static bool HasStandardValues(Type type) {
			return type.IsEnum || type == typeof(Boolean);
		}

		private static IEnumerable GetStandardValues(Type type) {
			if (type == typeof(Boolean)) {
				// A bool offers exactly two items, Boolean.TrueString and Boolean.FalseString.
				return new string[] { Boolean.TrueString, Boolean.FalseString };
			} else if (type.IsEnum) {
				return GetEnumValues(type).ToList();
			} else {
				throw new NotSupportedException();
			}
		}

		private static IEnumerable<string> GetEnumValues(Type type) {
			// Each public static field of an enum type is one of its named members, so this yields
			// one string for each member name.
			FieldInfo[] fields = type.GetFields(BindingFlags.Static | BindingFlags.Public);
			foreach (FieldInfo f in fields) {
				object e = Enum.Parse(type, f.Name, true);
				yield return e.ToString();
			}
		}
		#endregion

		#region EnumConverter

		private class EnumConverter : IValueConverter {
			#region IValueConverter Members

			public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
				return value.ToString();
			}

			public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
				// The target type is the bound property's type. A bool is parsed strictly, an enum
				// name is parsed case-insensitively, and any other type throws
				// NotSupportedException.
				if (targetType == typeof(Boolean)) {
					return Boolean.Parse(value.ToString());
				} else if (targetType.IsEnum) {
					return Enum.Parse(targetType, value.ToString(), true);
				} else {
					throw new NotSupportedException();
				}
			}

			#endregion
		}
		#endregion
	}
}
