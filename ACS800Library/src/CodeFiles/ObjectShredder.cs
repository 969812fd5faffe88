using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace ACS800Library.CodeFiles
{
    /// <summary>
    /// Copies objects into a DataTable: one column per public field and property of T (a nullable
    /// type gives its underlying type and allows nulls) and one row per item.
    /// </summary>
    public class ObjectShredder<T>
    {
        private readonly FieldInfo[] _fields = typeof(T).GetFields();
        private readonly PropertyInfo[] _properties = typeof(T).GetProperties();

        /// <summary>
        /// Fills the table passed in, adding the columns it lacks, or a new one when it is null. A
        /// load option, when given, loads each row with it.
        /// </summary>
        public DataTable Shred(IEnumerable<T> source, DataTable table, LoadOption? options)
        {
            if (table == null)
            {
                table = new DataTable(typeof(T).Name);
            }

            foreach (FieldInfo field in _fields)
            {
                AddColumn(table, field.Name, field.FieldType);
            }
            foreach (PropertyInfo property in _properties)
            {
                AddColumn(table, property.Name, property.PropertyType);
            }

            table.BeginLoadData();
            foreach (T item in source)
            {
                object[] values = new object[table.Columns.Count];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = DBNull.Value;
                }
                foreach (FieldInfo field in _fields)
                {
                    values[table.Columns[field.Name].Ordinal] = field.GetValue(item) ?? DBNull.Value;
                }
                foreach (PropertyInfo property in _properties)
                {
                    values[table.Columns[property.Name].Ordinal] = property.GetValue(item) ?? DBNull.Value;
                }

                if (options.HasValue)
                {
                    table.LoadDataRow(values, options.Value);
                }
                else
                {
                    table.LoadDataRow(values, true);
                }
            }
            table.EndLoadData();

            return table;
        }

        private static void AddColumn(DataTable table, string name, Type type)
        {
            if (table.Columns.Contains(name))
            {
                return;
            }

            Type underlyingType = Nullable.GetUnderlyingType(type);
            DataColumn column = table.Columns.Add(name, underlyingType ?? type);
            column.AllowDBNull = underlyingType != null || !type.IsValueType;
        }
    }
}
