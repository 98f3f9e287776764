/*
 * Lists the public methods of a type that carry an attribute whose ToString text contains
 * "WebMethod". For an attribute, that text is by default its full type name. A null type gives
 * null.
 */
using System;
using System.Reflection;
using System.Collections;

namespace DataTableAccess
{
	public class PeldadorReflection
	{
		public static MethodInfo[] GetWebMethods(Type type)
		{
			return GetMethods(type, "WebMethod");
		}

		private static MethodInfo[] GetMethods(Type type, string attributeFilter)
		{
			ArrayList aList = new ArrayList();
			if ( type != null )
			{
				MethodInfo[] info = type.GetMethods();
				if ( attributeFilter != null && attributeFilter.Length > 0 )
				{
					foreach ( MethodInfo mi in info )
					{
						object[] attrArray = mi.GetCustomAttributes(false);
						foreach ( object attr in attrArray )
						{
							// A method is added once for each matching attribute, so it can appear
							// more than once. Attributes inherited from overridden methods are not
							// checked.
							if ( attr.ToString().Contains(attributeFilter))
								aList.Add(mi);
						}
					}
					return (MethodInfo[])aList.ToArray(typeof(MethodInfo));
				}
				else
					return info;
			}
			return null;
		}
	}
}
