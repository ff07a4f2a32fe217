/*
 * Adds XmlWriter extension methods that write a value as a whole element or as an attribute, with
 * fixed text forms for dates and times. Every method does nothing when the writer is null, and
 * each nullable overload still writes the element or attribute, leaving it empty when there is no
 * value. The DateTime overloads forward to their nullable twins, so the formatting for each kind
 * lives in one place.
 */
using System;
using System.Xml;

namespace Flow.Common
{
    public static class XmlWriterExtensions
    {
        /// <summary>
        /// Passes value to XmlWriter.WriteValue(object), so the text follows that method's typed
        /// conversion rather than ToString.
        /// </summary>
        public static void WriteElement( this XmlWriter writer, string elementName, object value )
        {
            if ( writer != null )
            {
                writer.WriteStartElement( elementName );
                writer.WriteValue( value );
                writer.WriteEndElement();
            }
        }
        public static void WriteElement<T>( this XmlWriter writer, string elementName, T? value ) where T : struct
        {
            if ( writer != null )
            {
                writer.WriteStartElement( elementName );
                // The boxed nullable arrives as its underlying T, so WriteValue sees, for example,
                // an int 5 and writes 5; a null value yields an empty element.
                if ( value.HasValue ) writer.WriteValue( value );
                writer.WriteEndElement();
            }
        }
        public static void WriteElementDate( this XmlWriter writer, string elementName, DateTime value )
        {
            WriteElementDate(writer, elementName, (DateTime?)value);
        }
        public static void WriteElementDate( this XmlWriter writer, string elementName, DateTime? value )
        {
            if ( writer != null )
            {
                writer.WriteStartElement( elementName );
                // Only the date part is written, four-digit year first; any time of day is
                // dropped.
                if ( value.HasValue ) writer.WriteValue( value.Value.ToString( "yyyy-MM-dd" ) );
                writer.WriteEndElement();
            }
        }
        public static void WriteElementTime( this XmlWriter writer, string elementName, DateTime value )
        {
            WriteElementTime(writer, elementName, (DateTime?)value);
        }
        public static void WriteElementTime( this XmlWriter writer, string elementName, DateTime? value )
        {
            if ( writer != null )
            {
                writer.WriteStartElement( elementName );
                // HH is the 24-hour clock, so 2:05:09 p.m. writes 14:05:09; the date part is
                // dropped.
                if ( value.HasValue ) writer.WriteValue( value.Value.ToString( "HH:mm:ss" ) );
                writer.WriteEndElement();
            }
        }
        public static void WriteElementDatetime( this XmlWriter writer, string elementName, DateTime? value, string format = null )
        {
            if ( writer != null )
            {
                writer.WriteStartElement( elementName );
                if ( value.HasValue )
                {
                    // With no format, WriteValue(DateTime) emits the XML Schema dateTime form; an
                    // empty string counts as no format.
                    if ( String.IsNullOrEmpty( format ) )
                    {
                        writer.WriteValue( value.Value );
                    }
                    else
                    {
                        writer.WriteValue( value.Value.ToString( format ) );
                    }
                }
                writer.WriteEndElement();
            }
        }
        public static void WriteAttribute( this XmlWriter writer, string attributeName, object value )
        {
            if ( writer != null )
            {
                // An attribute can only be started while the writer is still inside an element's
                // start tag, so these methods must be called before that element's content or
                // children are written.
                writer.WriteStartAttribute( attributeName );
                writer.WriteValue( value );
                writer.WriteEndAttribute();
            }
        }
        public static void WriteAttribute<T>( this XmlWriter writer, string attributeName, T? value ) where T : struct
        {
            if ( writer != null )
            {
                writer.WriteStartAttribute( attributeName );
                // A null value still writes the attribute, with an empty string as its value.
                if ( value.HasValue ) writer.WriteValue( value );
                writer.WriteEndAttribute();
            }
        }
        public static void WriteAttributeDate( this XmlWriter writer, string attributeName, DateTime value )
        {
            WriteAttributeDate(writer, attributeName, (DateTime?)value);
        }
        public static void WriteAttributeDate( this XmlWriter writer, string attributeName, DateTime? value )
        {
            if ( writer != null )
            {
                writer.WriteStartAttribute( attributeName );
                if ( value.HasValue ) writer.WriteValue( value.Value.ToString( "yyyy-MM-dd" ) );
                writer.WriteEndAttribute();
            }
        }
        public static void WriteAttributeTime( this XmlWriter writer, string attributeName, DateTime value )
        {
            WriteAttributeTime(writer, attributeName, (DateTime?)value);
        }
        public static void WriteAttributeTime( this XmlWriter writer, string attributeName, DateTime? value )
        {
            if ( writer != null )
            {
                writer.WriteStartAttribute( attributeName );
                if ( value.HasValue ) writer.WriteValue( value.Value.ToString( "HH:mm:ss" ) );
                writer.WriteEndAttribute();
            }
        }
    }
}
