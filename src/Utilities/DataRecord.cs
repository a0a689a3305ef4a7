/*
 * The rows SqliteAdapter writes and reads: a DataRecord is one row as a list of DataRecordUnits,
 * each the text of one field with the field's type and name. FieldToPropertyConvert names a
 * column after the field's name and type and reads both back from the column name.
 */
using System;
using System.Collections.Generic;

namespace SelleVan.Utilities
{
    internal class DataRecord : List<DataRecordUnit>
    {
    }

    internal class DataRecordUnit
    {
        public DataRecordUnit(Type targetType, string content, string friendlyName)
        {
            TargetType = targetType;
            Content = content;
            FriendlyName = friendlyName;
        }

        /// <summary>
        /// Null for a column whose name carries no type.
        /// </summary>
        public Type TargetType { get; private set; }

        /// <summary>
        /// Null stands for a database NULL.
        /// </summary>
        public string Content { get; private set; }

        public string FriendlyName { get; private set; }
    }

    internal static class FieldToPropertyConvert
    {
        /// <summary>
        /// Column names are "name#type", the type assembly-qualified so that it can be loaded back.
        /// </summary>
        private const char Separator = '#';

        public static string GetPropertyName(Type fieldType, string fieldName)
        {
            return fieldName + Separator + fieldType.AssemblyQualifiedName;
        }

        /// <summary>
        /// A column added under the plain field name gives null.
        /// </summary>
        public static Type GetFieldType(string column)
        {
            int index = column.IndexOf(Separator);
            return index < 0 ? null : Type.GetType(column.Substring(index + 1), false);
        }

        public static string GetFieldName(string column)
        {
            int index = column.IndexOf(Separator);
            return index < 0 ? column : column.Substring(0, index);
        }
    }
}
