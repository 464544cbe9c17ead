using System;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using RegexImporter.Common;

namespace RegexImporter.Utils
{
	/// <summary>
	/// Turns the names of the configuration into types, and the captured text into values.
	/// </summary>
	public class TypeConverter
	{
		private static Regex numericType = new Regex("^[SU]?(Byte|Int[0-9]*|Float|Double|Decimal|NewDecimal|Number)$");

		private static Regex dateType = new Regex("Date|Time");

		/// <summary>
		/// Loads the assembly by its name and returns the class. Both must exist.
		/// </summary>
		public static Type LoadTypeFromAssembly(string assembly, string className)
		{
			return Assembly.Load(assembly).GetType(className, true);
		}

		/// <summary>
		/// The type names a provider's enum member in full, for example
		/// MySql.Data.MySqlClient.MySqlDbType.Int32. The enum is looked up among the loaded assemblies.
		/// </summary>
		public object GetDatabaseTypeFromString(string type)
		{
			int dot = type.LastIndexOf('.');
			string enumName = type.Substring(0, Math.Max(dot, 0));

			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(enumName);
				if (t != null && t.IsEnum)
					return Enum.Parse(t, type.Substring(dot + 1));
			}
			throw new ArgumentException("Unknown database type " + type);
		}

		/// <summary>
		/// Numeric types give a decimal, date and time types a DateTime (read with the Param's
		/// format when it has one), all other types the text itself.
		/// </summary>
		public object Convert(Param p, string value)
		{
			string member = p.DatabaseType.Substring(p.DatabaseType.LastIndexOf('.') + 1);

			if (numericType.IsMatch(member))
				return decimal.Parse(value, CultureInfo.InvariantCulture);
			if (dateType.IsMatch(member))
			{
				if (p.Format == null)
					return DateTime.Parse(value, CultureInfo.InvariantCulture);
				return DateTime.ParseExact(value, p.Format, CultureInfo.InvariantCulture);
			}
			return value;
		}
	}
}
