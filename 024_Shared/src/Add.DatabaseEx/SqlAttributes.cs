/*
 * Attribute markers that describe how a class or struct maps onto a SQL table. Fields and
 * properties can be left out, marked as key or identity columns, or given an explicit column type
 * string. TableAttribute works out the table name by looking the attribute up on the type,
 * inherited copies included, and joining its prefix and name, with the type's own name as the
 * fallback.
 */
using System;
using System.Reflection;

namespace SqlEx
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class SqlIgnoreAttribute : Attribute
    {
        public SqlIgnoreAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class IdentityAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class SqlTypeAttribute : Attribute
    {
        public readonly string TypeStr;

        public SqlTypeAttribute(string type)
        {
            TypeStr = type;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class TableAttribute : Attribute
    {
        public string Name;
        public string Prefix;

        public TableAttribute()
        {
        }

        public TableAttribute(string tableName)
        {
            Name = tableName;
        }

        public static string GetTableName(Type t)
        {
            var tabAtt = (TableAttribute)Attribute.GetCustomAttribute(t, typeof(TableAttribute), true);//gets custom attribute on class from base class as well
            if (tabAtt == null)
                return t.Name;
            // A null or empty Prefix adds nothing, and a null or empty Name falls back to the type
            // name. For example, [Table(Prefix = "t_")] on class Meter gives "t_Meter", and no
            // attribute at all gives "Meter".
            return (string.IsNullOrEmpty(tabAtt.Prefix) ? string.Empty : tabAtt.Prefix) +
             (string.IsNullOrEmpty(tabAtt.Name) ? t.Name : tabAtt.Name);
        }

        public static string GetTableName<T>()
        {
            return GetTableName(typeof(T));
        }
    }
}
