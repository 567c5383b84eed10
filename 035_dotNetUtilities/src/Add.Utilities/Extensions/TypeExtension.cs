using System;

namespace Add.Utilities.Extensions
{
	public static class TypeExtension
	{
		/// <summary>
		/// Имя типа с именем сборки без версии ("Namespace.Type, Assembly") - читается обратно Type.GetType
		/// </summary>
		public static string SimpleQualifiedName(this Type type)
		{
			return string.Format("{0}, {1}", type.FullName, type.Assembly.GetName().Name);
		}
	}
}
