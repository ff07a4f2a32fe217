/*
 * Formats single values as CSV fields, each by default preceded by the separator, so a caller
 * builds a row by appending the results in column order.
 */
using System;

namespace Flow.Common
{
    public class CsvValue
    {
        public string Separator
        {
            get
            {
                return _separator;
            }
        }

        private readonly string _separator = ",";

        public CsvValue () {  }

        public CsvValue(string separator)
        {
            _separator = separator;
        }
        public string PrepareCsvValue(object value, bool prependSeparator = true)
        {
            var valueString = FlowFunctions.GetNullableValue(value, "").ToString();

            if (!string.IsNullOrEmpty(valueString))
            {

                // Quotes are doubled before any wrapping, so a"b becomes a""b and then "a""b"
                // below.
                valueString = valueString.Replace("\"", "\"\"");
                // A leading minus gets a space in front, so -5 becomes " -5".
                if (valueString.StartsWith("-"))
                {
                    valueString = " " + valueString;
                }

                if (valueString.EndsWith("\n"))
                {
                    valueString = valueString.TrimEnd('\n');
                }

                // Checked after the newline trim, so "x\r\n" ends up as "x", while "x\n\r" keeps
                // its "\n".
                if (valueString.EndsWith("\r"))
                {
                    valueString = valueString.TrimEnd('\r');
                }

                if (valueString.Contains(_separator) || valueString.Contains("\"") || valueString.Contains("\r") || valueString.Contains("\n"))
                {
                    valueString = "\"" + valueString + "\"";
                } 
                
                // Runs after the quoting test, so a field holding a carriage return stays quoted
                // once it becomes a space.
                if (valueString.Contains("\r"))
                {
                    valueString = valueString.Replace("\r", " ");
                } 
            }

            // Empty and null values still emit the separator, which keeps later columns in place.
            if (prependSeparator)
            {
                valueString = _separator + valueString;
            }
            return valueString;
        }

        

        
    }
}
