/*
 * Returns the first T attribute on the enum member's field, found by the value's name, or null if
 * it has none.
 */
using System;
using System.Reflection;
using IXBERO.Core.Utilities;
public static class EnumUtilities
{
	public static T GetEnumProp<T>(System.Enum value) where T:System.Attribute
	{
		T ret = null;

		Type type = value.GetType();
		FieldInfo fi = TypeExtensionsWS.GetCompatibleTypeInfo(type).GetField(value.ToString());
		T[] attributes = fi.GetCustomAttributes(typeof(T), false) as T[];
		if (attributes.Length > 0)
		{
			ret = attributes[0];
		}

		return ret;
	}

}
