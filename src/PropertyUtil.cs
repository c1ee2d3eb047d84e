/*
 * Decides by reflection whether a binding's property path can be written on a given object. It
 * walks the leading path segments to reach the owner of the last property, then checks whether
 * that property has a setter. A null binding, path or object counts as read-only.
 */
using System.Linq;
using System.Reflection;
using System;
using System.Windows.Data;

namespace ILOG.Controls.Gantt {
	static class PropertyUtil {
		public static bool IsBindingReadOnly(Binding binding, object obj) {
			if (binding == null || binding.Path == null || obj == null) {
				return true;
			} else {
				return IsPropertyPathReadOnly(binding.Path.Path, obj);
			}
		}

		public static bool IsPropertyPathReadOnly(string propertyPath, object obj) {
			if (obj == null) {
				return true;
			}

			// A path with no dot names a property directly on obj.
			if (!propertyPath.Contains('.')) {
				return IsPropertyReadOnly(propertyPath, obj);
			} else {
				string[] paths = propertyPath.Split('.');
				// Reads every segment but the last. For example, "A.B.C" reads A, then B, and
				// tests C for a setter. A segment that is missing, unreadable, null or throws makes
				// the path read-only.
				for (int i = 0; i < paths.Length - 1; i++) {
					// Leading segments match names case-insensitively, while the last segment is
					// looked up with case.
					PropertyInfo prop = obj.GetType().GetProperty(paths[i], BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
					if (prop == null || !prop.CanRead)
						return true;
					try {
						obj = prop.GetValue(obj, null);
					} catch (Exception e) {
						if (Error.IsCriticalException(e))
							throw;
						else
							return true;
					}
					if (obj == null)
						return true;
				}

				return IsPropertyReadOnly(paths[paths.Length - 1], obj);
			}
		}

		private static bool IsPropertyReadOnly(string propertyName, object obj) {
			Type type = obj.GetType();
			PropertyInfo prop = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);

			if (prop == null || !prop.CanWrite)
				return true;

			// Even when a setter exists, a no-argument instance method named "Is" + name +
			// "ReadOnly", public or not, can veto it. For a property Title, IsTitleReadOnly
			// returning true makes the path read-only.
			MethodInfo methodInfo = type.GetMethod("Is" + propertyName + "ReadOnly", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { }, null);
			return methodInfo != null && (bool)methodInfo.Invoke(obj, new object[] { });
		}
	}
}
