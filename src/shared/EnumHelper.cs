using System;

namespace telvelio.shared
{
	/// <summary>
	/// Names and values of enums: a value's name, all values, and parsing a name with a default.
	/// </summary>
	internal static class EnumHelper
	{
		public static string EnumToString<T>(this T value) where T : struct, Enum
		{
			return value.ToString();
		}

		public static T[] EnumValues<T>() where T : struct, Enum
		{
			return Enum.GetValues<T>();
		}

		public static bool IsEnumName<T>(string name) where T : struct, Enum
		{
			return name != null && Enum.IsDefined(typeof(T), name);
		}

		public static bool IsEnumValue<T>(T value) where T : struct, Enum
		{
			return Enum.IsDefined(value);
		}

		public static T StringToEnum<T>(string name, T defaultValue) where T : struct, Enum
		{
			return IsEnumName<T>(name) ? Enum.Parse<T>(name) : defaultValue;
		}
	}
}
