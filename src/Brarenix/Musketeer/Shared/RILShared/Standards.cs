using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Brarenix.Musketeer.Shared.RILShared
{
	/// <summary>
	/// Text of an object for the debug log: its type and its public fields and properties,
	/// "Type{Name=Value, ...}"; objects among them are written the same way up to a few levels.
	/// </summary>
	public static class Standards
	{
		private const int MAX_LEVEL = 2;

		public static string ToString(object obj, int level = 0)
		{
			if (obj == null) return "null";
			Type type = obj.GetType();
			if (type.IsPrimitive || type.IsEnum || obj is string || obj is DateTime || obj is decimal) return obj.ToString();
			if (obj is IEnumerable list)
				return "[" + string.Join(", ", list.Cast<object>().Select(o => level < MAX_LEVEL ? ToString(o, level + 1) : o?.ToString())) + "]";
			if (level >= MAX_LEVEL) return type.Name;
			StringBuilder sb = new StringBuilder(type.Name).Append('{');
			bool first = true;
			foreach (MemberInfo m in type.GetMembers(BindingFlags.Public | BindingFlags.Instance)
				.Where(m => m is FieldInfo || m is PropertyInfo p && p.CanRead && p.GetIndexParameters().Length == 0))
			{
				object value;
				try
				{
					value = m is FieldInfo f ? f.GetValue(obj) : ((PropertyInfo)m).GetValue(obj, null);
				}
				catch (Exception)
				{
					continue;
				}
				if (!first) sb.Append(", ");
				first = false;
				sb.Append(m.Name).Append('=').Append(ToString(value, level + 1));
			}
			return sb.Append('}').ToString();
		}
	}
}
