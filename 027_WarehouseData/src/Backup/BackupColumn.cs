/*
 * Maps a column's CLR type to one of the backup value types and pairs it with a column name.
 * Nullable types are unwrapped first, integers of every width and sign collapse to Int64, and any
 * type not listed is stored as String.
 */
using System;

namespace Warehouse.Data.Backup
{
    public sealed class BackupColumn
    {
        public string Name { get; set; }

        public BackupValueType Type { get; set; }

        public BackupColumn()
        {
        }

        public BackupColumn(string name, BackupValueType type)
        {
            Name = name;
            Type = type;
        }

        public static BackupValueType FromClrType(Type type)
        {
            // Unwraps Nullable<T> so that int? maps like int; a type that is not nullable is kept
            // as it is.
            type = Nullable.GetUnderlyingType(type) ?? type;

            if (type == typeof(string) || type == typeof(char))
                return BackupValueType.String;

            // Unsigned types, ulong included, go to Int64 as well, so the ulong values above
            // long.MaxValue do not fit this type.
            if (type == typeof(long) || type == typeof(int) || type == typeof(short) ||
                type == typeof(byte) || type == typeof(sbyte) ||
                type == typeof(uint) || type == typeof(ushort) || type == typeof(ulong))
                return BackupValueType.Int64;

            if (type == typeof(double) || type == typeof(float))
                return BackupValueType.Double;

            if (type == typeof(decimal))
                return BackupValueType.Decimal;

            if (type == typeof(bool))
                return BackupValueType.Boolean;

            // DateTimeOffset shares DateTime's backup type, so the two cannot be told apart by
            // Type alone.
            if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
                return BackupValueType.DateTime;

            if (type == typeof(byte[]))
                return BackupValueType.Bytes;

            if (type == typeof(Guid))
                return BackupValueType.Guid;

            if (type == typeof(TimeSpan))
                return BackupValueType.TimeSpan;

            // Any type not matched above, enums and char arrays included, falls back to String.
            return BackupValueType.String;
        }

        public override string ToString()
        {
            return $"{Name} ({Type})";
        }
    }
}
