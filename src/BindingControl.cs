using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ILOG.Controls.Gantt {
	/// <summary>
	/// A class to compute values of bindings not attached to the visual tree,
	/// so that columns don't have to be part
	/// of the visual tree.
	/// </summary>
	class BindingControl : Control {
		#region Value

		public object Value {
			get { return GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(object), typeof(BindingControl),
			new PropertyMetadata(null));
		#endregion

		/// <summary>
		/// One shared instance evaluates every binding, so calls must not overlap.
		/// </summary>
		private static BindingControl Singleton = new BindingControl();

		public static object GetValue(object dataContext, Binding binding) {
			if (binding == null) {
				// With no binding, the item itself is the value.
				return dataContext;
			}

			Singleton.DataContext = dataContext;
			// The OneTime copy takes only the path. The caller's converter and mode are not
			// applied.
			Binding b = new Binding() {
				Path = binding.Path,
				Mode = BindingMode.OneTime
			};

			Singleton.SetBinding(ValueProperty, b);
			object result = Singleton.Value;
			// Overwriting the local value removes the binding before the next call.
			Singleton.SetValue(ValueProperty, DependencyProperty.UnsetValue);
			return result;
		}
	}
}
