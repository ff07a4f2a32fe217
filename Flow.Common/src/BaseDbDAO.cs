/*
 * Gives data-access classes helpers that read one column from a DbDataReader and turn a database
 * NULL into null or a caller-chosen default. Each type has an overload by column index that does
 * the work and one by column name that looks up the ordinal with GetOrdinal and delegates. Except
 * in the DateTime reader, conversion errors reach the caller.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using System.Data.Common;

namespace Flow.Common
{
    public abstract class BaseDbDAO
    {
        /// <summary>
        /// The only reader here that catches errors. Any exception while reading is reported
        /// through ErrorHelper with the column index and name, and null is returned, so a bad value
        /// looks the same as NULL.
        /// </summary>
        protected DateTime? GetNullableDateTime(DbDataReader reader, int columnIndex)
        {
            DateTime? dtRes = null;
            try
            {
                if (!reader.IsDBNull(columnIndex))
                {
                    dtRes = reader.GetDateTime(columnIndex);
                }
            }
            catch (Exception excp)
            {
                //log exception
                ErrorHelper.ReportError(
                    excp,
                    string.Format("Error getting datetime value (col{0} -  {1}) from database.", columnIndex, reader.GetName(columnIndex)));
            }

            return dtRes;
        }

        /// <summary>
        /// GetOrdinal runs before the index overload's try block, so an unknown column name throws
        /// to the caller.
        /// </summary>
        protected DateTime? GetNullableDateTime(DbDataReader reader, string columnName)
        {
            return GetNullableDateTime(reader, reader.GetOrdinal(columnName));
        }

        protected string GetNullableString(DbDataReader reader, int columnIndex)
        {
            if (reader.IsDBNull(columnIndex))
            {
                return null;
            }

            return reader.GetString(columnIndex);
        }

        /// <summary>
        /// Returns defaultValue only for NULL; an empty string in the column is returned as is.
        /// </summary>
        protected string GetNullableString(DbDataReader reader, int columnIndex, string defaultValue)
        {
            return GetNullableString(reader, columnIndex) ?? defaultValue;
        }

        protected string GetNullableString(DbDataReader reader, string columnName)
        {
            return GetNullableString(reader, reader.GetOrdinal(columnName));
        }

        /// <summary>
        /// Reads the raw value and parses its string form, so a stored "01:30:00" gives one hour
        /// thirty minutes. Text that TimeSpan.Parse cannot read throws FormatException.
        /// </summary>
        protected TimeSpan? GetNullableTimeSpan(DbDataReader reader, int columnIndex, TimeSpan? defaultValue = null)
        {
            if (reader.IsDBNull(columnIndex))
            {
                return defaultValue;
            }
            return TimeSpan.Parse(reader.GetValue(columnIndex).ToString());
        }

        protected TimeSpan? GetNullableTimeSpan(DbDataReader reader, string columnName, TimeSpan? defaultValue = null)
        {
            return GetNullableTimeSpan(reader, reader.GetOrdinal(columnName), defaultValue);
        }

        /// <summary>
        /// The first GetBytes call, with a null buffer, returns the column length; the second
        /// copies that many bytes into b. A NULL column and a zero-length value both leave b null
        /// and return 0, so callers cannot tell them apart. Example: a 512-byte value yields a
        /// 512-byte array and a return of 512.
        /// </summary>
        protected long GetNullableBlob(DbDataReader reader, int columnIndex, ref byte[] b)
        {
            if (reader.IsDBNull(columnIndex))
            {
                b = null;
                return 0;
            }

            long bytes = 0;
            bytes = reader.GetBytes(columnIndex, 0, null, 0, 0);
            b = new byte[bytes];

            if (bytes > 0)
                bytes = reader.GetBytes(columnIndex, 0, b, 0, Convert.ToInt32(bytes));
            else if (bytes == 0)
                b = null;
            return bytes;
        }

        /// <summary>
        /// GetInt32 reads the value as a 32-bit int. Passing an int default picks this overload;
        /// leaving out the default picks the int? form below.
        /// </summary>
        protected int GetNullableInt(DbDataReader reader, int columnIndex, int defaultValue)
        {
            if (reader.IsDBNull(columnIndex))
            {
                return defaultValue;
            }
            return reader.GetInt32(columnIndex);
        }

        protected int GetNullableInt(DbDataReader reader, string columnName, int defaultValue)
        {
            return GetNullableInt(reader, reader.GetOrdinal(columnName), defaultValue);
        }

        protected int? GetNullableInt(DbDataReader reader, int columnIndex, int? defaultValue = null)
        {
            if (reader.IsDBNull(columnIndex))
            {
                return defaultValue;
            }
            return reader.GetInt32(columnIndex);
        }

        protected int? GetNullableInt(DbDataReader reader, string columnName, int? defaultValue = null)
        {
            return GetNullableInt(reader, reader.GetOrdinal(columnName), defaultValue);
        }

        /// <summary>
        /// Uses Convert.ToUInt32 on the raw value instead of a typed getter, so any convertible
        /// numeric column works; a negative or too-large value throws OverflowException. With the
        /// default of 0, NULL and 0 read the same.
        /// </summary>
        protected uint GetNullableUInt(DbDataReader reader, int columnIndex, uint defaultValue = 0)
        {
            if (reader.IsDBNull(columnIndex))
            {
                return defaultValue;
            }
            return Convert.ToUInt32(reader.GetValue(columnIndex));
        }

        protected uint GetNullableUInt(DbDataReader reader, string columnName, uint defaultValue = 0)
        {
            return GetNullableUInt(reader, reader.GetOrdinal(columnName), defaultValue);
        }

        protected uint? GetNullableUInt(DbDataReader reader, int columnIndex, uint? defaultValue = null)
        {
            if (reader.IsDBNull(columnIndex))
            {
                return defaultValue;
            }
            return Convert.ToUInt32(reader.GetValue(columnIndex));
        }

        protected uint? GetNullableUInt(DbDataReader reader, string columnName, uint? defaultValue = null)
        {
            return GetNullableUInt(reader, reader.GetOrdinal(columnName), defaultValue);
        }

        /// <summary>
        /// GetDouble reads the column as a double.
        /// </summary>
        protected double? GetNullableDouble(DbDataReader reader, int columnIndex, double? defaultValue = null)
        {
            if (reader.IsDBNull(columnIndex))
            {
                return defaultValue;
            }
            return reader.GetDouble(columnIndex);
        }

        protected double? GetNullableDouble(DbDataReader reader, string columnName, double? defaultValue = null)
        {
            return GetNullableDouble(reader, reader.GetOrdinal(columnName), defaultValue);
        }

        /// <summary>
        /// Converts the raw value the same way as the uint readers, with 64-bit range; a negative
        /// value throws OverflowException.
        /// </summary>
        protected ulong GetNullableULong(DbDataReader reader, int columnIndex, ulong defaultValue = 0)
        {
            if (reader.IsDBNull(columnIndex))
            {
                return defaultValue;
            }
            return Convert.ToUInt64(reader.GetValue(columnIndex));
        }

        protected ulong GetNullableULong(DbDataReader reader, string columnName, ulong defaultValue = 0)
        {
            return GetNullableULong(reader, reader.GetOrdinal(columnName), defaultValue);
        }

        protected ulong? GetNullableULong(DbDataReader reader, int columnIndex, ulong? defaultValue = null)
        {
            if (reader.IsDBNull(columnIndex))
            {
                return defaultValue;
            }
            return Convert.ToUInt64(reader.GetValue(columnIndex));
        }

        protected ulong? GetNullableULong(DbDataReader reader, string columnName, ulong? defaultValue = null)
        {
            return GetNullableULong(reader, reader.GetOrdinal(columnName), defaultValue);
        }
    }
}
