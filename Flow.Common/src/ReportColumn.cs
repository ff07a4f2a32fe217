/*
 * Describes one column of a report: the database column name, the header text, its .NET type, its
 * width and wrapping, and whether and how it can be filtered. The properties simply expose the
 * fields, so the constructors only set starting values.
 */
using System;

namespace Flow.Common
{
    public class ReportColumn
    {
        private string displayName;
        private string dbName;
        private Type type;
        private bool allowFiltering;
        private int filterWidth;
        private string width = String.Empty;
        private bool wrap = true;
        private int filterDelay = 1500; // Starting point for delay in milliseconds

        /// <summary>
        /// The header text equals the database name and the type is string. Filtering stays off and
        /// DoHtmlEncode is false.
        /// </summary>
        public ReportColumn(string databaseName)
        {
            dbName = databaseName;
            displayName = dbName;
            type = typeof (string);
        }


        /// <summary>
        /// Leaves the width empty, wrapping on, filtering off and DoHtmlEncode false.
        /// </summary>
        public ReportColumn(string userName, string databaseName, Type columnType)
        {
            displayName = userName;
            dbName = databaseName;
            type = columnType;
        }

        public ReportColumn(string userName, string databaseName, Type columnType, string columnWidth, bool columnWrap, int filterWidth, bool htmlEncode=true)
        {
            displayName = userName;
            dbName = databaseName;
            type = columnType;
            width = columnWidth;
            wrap = columnWrap;
            this.filterWidth = filterWidth;
            // Here filtering turns on only through a positive width: a filterWidth of 0 keeps it
            // off and 120 turns it on. Setting FilterWidth later does not change AllowFiltering.
            if (filterWidth > 0)
                allowFiltering = true;

            DoHtmlEncode = htmlEncode;
        }

        public bool DoHtmlEncode { get; set; }

        public int FilterWidth
        {
            get { return filterWidth; }
            set { filterWidth = value;}
        }

        public int FilterDelay
        {
            get { return filterDelay; }
            set { filterDelay = value; }
        } 


        public bool AllowFiltering
        {
            get { return allowFiltering; }
            set { allowFiltering = value; }
        }

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        public string DbName
        {
            get { return dbName; }
            set { dbName = value; }
        }

        public Type Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Width
        {
            get { return width; }
            set { width = value; }
        }

        public bool Wrap
        {
            get { return wrap; }
            set { wrap = value; }
        }
    } // end class ReportColumn
} // end namespace Flow.Common
