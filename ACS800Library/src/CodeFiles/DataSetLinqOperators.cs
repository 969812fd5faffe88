/*
 * Turns a sequence of objects into a DataTable by passing it to ObjectShredder<T>. The
 * one-argument form passes null for both the table and the load option.
 */
using System.Collections.Generic;
using System.Data;

namespace ACS800Library.CodeFiles
{
    public static class DataSetLinqOperators
    {
        public static DataTable CopyToDataTable<T>(
            this IEnumerable<T> source)
        {
            return new ObjectShredder<T>().Shred(source, null, null);
        }

        public static DataTable CopyToDataTable<T>(
            this IEnumerable<T> source,
            DataTable table,
            LoadOption? options)
        {
            return new ObjectShredder<T>().Shred(source, table, options);
        }
    }
}
