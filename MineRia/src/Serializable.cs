/*
 * Turns objects into XML and back with XmlSerializer, working through files, streams, strings or
 * an XDocument, and provides a dictionary type that XmlSerializer can write and read. The
 * file-based methods open a FileStream and pass it to the stream-based ones, so a failure at
 * either level is caught, logged through ErrorLog.Log and returned as false or default(T) instead
 * of being thrown. SerializableDictionary writes its own XML through IXmlSerializable: each entry
 * becomes an item element holding a key element and a value element, and ReadXml expects exactly
 * that layout back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;
using System.Xml.Linq;

namespace MineRia
{
    /// <summary>
    /// A Dictionary that XmlSerializer can handle through IXmlSerializable. When it is the object
    /// being serialized, its outer element is named Dictionary and the entries are written inside
    /// it.
    /// </summary>
    [XmlRoot("Dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        /// <summary>
        /// Required by IXmlSerializable
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
            // Returning null is the usual answer for IXmlSerializable; ReadXml and WriteXml fix
            // the layout instead of a schema.
            return null;
        }

        /// <summary>
        /// Add dictionary to dictionary
        /// </summary>
        /// <param name="dictionary"></param>
        public void AddDictionary(Dictionary<TKey, TValue> dictionary)
        {
            // Entries are copied one at a time with Add, so a key that is already present throws
            // ArgumentException and stops the copy partway, keeping the entries added before it.
            foreach (KeyValuePair<TKey, TValue> v in dictionary)
            {
                this.Add(v.Key, v.Value);
            }
        }
        
        /// <summary>
        /// Read XML
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            // Each serializer reads the element that one key or value was written as, inside the
            // key and value wrappers that WriteXml produces.
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // An empty wrapper element has no end tag. Once Read has stepped past it the method
            // returns at once, skipping the final ReadEndElement because there is no end tag to
            // consume.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
            {
                return;
            }

            // Runs until the reader reaches the wrapper's own end tag. Each pass consumes one item
            // element, so entries are read in document order and added to whatever the dictionary
            // already holds.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // A key that appears twice in the XML, or that is already in the dictionary, makes
                // Add throw ArgumentException.
                this.Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace and comments between items, so the loop test sees either the
                // next item start tag or the wrapper's end tag.
                reader.MoveToContent();
            }

            // Consumes the wrapper's end tag, leaving the reader just after the dictionary, where
            // XmlSerializer expects ReadXml to stop.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Write XML
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            // XmlSerializer writes the outer element before calling WriteXml and closes it
            // afterwards, so only the items are written here. Each key and value is serialized as
            // its own element nested inside the key or value wrapper.
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // Items follow the dictionary's enumeration order. An empty dictionary writes no items
            // and reads back as empty.
            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = (TValue)base[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }

    }

    /// <summary>
    /// Every public method here catches any exception, logs it with ErrorLog.Log under a tag naming
    /// the method, and returns false or default(T). Callers therefore have to check the result
    /// rather than catch.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// ExtentedStringWriter class used by XmlWriterHelper
        /// </summary>
        public sealed class ExtentedStringWriter : StringWriter
        {
            /// <summary>
            /// The encoding reported to writers that use this StringWriter. The text itself is
            /// still held in the StringBuilder as a .NET string.
            /// </summary>
            private readonly Encoding stringWriterEncoding;

            public ExtentedStringWriter(StringBuilder builder, Encoding desiredEncoding)
                : base(builder)
            {
                stringWriterEncoding = desiredEncoding;
            }

            /// <summary>
            /// StringWriter normally reports UTF-16. XmlSerializer takes the encoding it names in
            /// the XML declaration from this property, so overriding it makes the declaration show
            /// the encoding passed to the constructor.
            /// </summary>
            public override Encoding Encoding
            {
                get { return stringWriterEncoding; }
            }
        }

        /// <summary>
        /// Serialize an object to a file (including namespace headers)
        /// </summary>
        /// <param name="toSerialize"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool Serialize(object toSerialize, string filename, bool includeNamespaces = true)
        {
            try
            {
                // FileMode.Create makes a new file or truncates an existing one before anything is
                // written.
                using (FileStream file = new FileStream(filename, FileMode.Create, FileAccess.Write))
                {
                    // SerializeToStream catches its own errors, so this catch only sees failures
                    // to open or close the file, such as a missing folder or denied access.
                    return SerializeToStream(toSerialize, file, includeNamespaces);
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.Log("XmlHelper.Serialize", ex);
            }

            // Reached only after an exception has been logged.
            return false;
        }

        /// <summary>
        /// Serialize an object (including namespace headers)
        /// </summary>
        /// <param name="toSerialize"></param>
        /// <returns></returns>
        public static bool SerializeToString(object toSerialize, out string str)
        {
            // Setting str to empty first gives the out parameter a defined value when
            // serialization fails.
            str = string.Empty;
            try
            {
                // Uses the runtime type of toSerialize. A null argument throws
                // NullReferenceException here, which is caught and logged, and the method returns
                // false.
                XmlSerializer xsSubmit = new XmlSerializer(toSerialize.GetType());
                StringBuilder stringBuilder = new StringBuilder();

                // With this writer the XML declaration names UTF-8 even though the result is a
                // .NET string.
                var myWriter = new ExtentedStringWriter(stringBuilder, Encoding.UTF8);
                xsSubmit.Serialize(myWriter, toSerialize);
                str = myWriter.ToString();
                return true;
            }
            catch (System.Exception ex)
            {
                ErrorLog.Log("XmlHelper.Serialize", ex);
            }
            return false;
        }

        /// <summary>
        /// Serialize an object to a memory stream (including namespace headers)
        /// Note that the stream MUST be disposed when finished.
        /// </summary>
        /// <param name="toSerialize"></param>
        /// <returns></returns>
        public static bool SerializeToStream(object toSerialize, System.IO.Stream stream, bool includeNamespaces = true)
        {
            try
            {
                // Without namespaces, the serializer gets an empty default namespace and a
                // namespace list holding only the empty qualified name. This stops the xsi and xsd
                // declarations from being written on the root element.
                if (!includeNamespaces)
                {
                    XmlSerializer ser = new XmlSerializer(toSerialize.GetType(), "");
                    if (ser != null)
                    {
                        XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
                        ser.Serialize(stream, toSerialize, ns);
                    }
                }
                else
                {
                    XmlSerializer ser = new XmlSerializer(toSerialize.GetType());
                    if (ser != null)
                    {
                        ser.Serialize(stream, toSerialize);
                    }
                }
                // The stream is left open; the caller owns it and must dispose it.
                return true;
            }
            catch (System.Exception ex)
            {
                ErrorLog.Log("XmlHelper.SerializeToStream", ex);
            }
            return false;
        }

        /// <summary>
        /// Serialize an object to a file (including namespace headers)
        /// </summary>
        /// <param name="toSerialize"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool Serialize<T>(T toSerialize, string filename, bool includeNamespaces = true)
        {
            try
            {
                using (FileStream file = new FileStream(filename, FileMode.Create, FileAccess.Write))
                {
                    // Same path as the object overload, except that the serializer is built for T.
                    return SerializeToStream<T>(toSerialize, file,includeNamespaces);
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.Log("XmlHelper.Serialize<T>", ex);
            }

            return false;
        }

        /// <summary>
        /// Serialize an object to a memory stream (including namespace headers)
        /// Note that the stream MUST be disposed when finished.
        /// </summary>
        /// <param name="toSerialize"></param>
        /// <returns></returns>
        public static bool SerializeToStream<T>(T toSerialize, System.IO.Stream stream, bool includeNamespaces = true)
        {
            try
            {
                if (!includeNamespaces)
                {
                    // Built from typeof(T), the declared type, rather than from the runtime type
                    // of toSerialize as in the object overload.
                    XmlSerializer ser = new XmlSerializer(typeof(T), "");
                    if (ser != null)
                    {
                        XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
                        ser.Serialize(stream, toSerialize, ns);
                    }
                }
                else
                {
                    XmlSerializer ser = new XmlSerializer(typeof(T));
                    if (ser != null)
                    {
                        ser.Serialize(stream, toSerialize);
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                ErrorLog.Log("XmlHelper.SerializeToStream<T>", ex);
            }
            return false;
        }

        /// <summary>
        /// Deserialize from a file
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static T Deserialize<T>(string filename)
        {
            try
            {
                // A missing file returns default(T) without logging, the same result as a failed
                // read, so callers cannot tell the two apart.
                if (File.Exists(filename))
                {
                    using (System.IO.FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                    {
                        // Deserialization errors are caught inside DeserializeFromStream; this
                        // outer catch covers opening the file.
                        return DeserializeFromStream<T>(stream);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.Log("XmlHelper.Deserialize<T>", ex);
            }
            return default(T);
        }

        public static T Deserialize<T>(string filename, XmlReaderSettings settings)
        {
            try
            {
                if (File.Exists(filename))
                {
                    using (System.IO.FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                    {
                        // The settings are passed through unchanged to XmlReader.Create.
                        return DeserializeFromStream<T>(stream, settings);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.Log("XmlHelper.Deserialize<T>", ex);
            }
            return default(T);
        }

        /// <summary>
        /// Deserialize from a stream
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static T DeserializeFromStream<T>(System.IO.Stream stream)
        {
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(T));
                // By default, disposing an XmlReader created over a stream does not close that
                // stream, so the caller keeps ownership of it.
                using (XmlReader xmlReader = XmlReader.Create(stream))
                {
                    T returnedValue = (T)ser.Deserialize(xmlReader);
                    xmlReader.Close();
                    return returnedValue;
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.Log("XmlHelper.DeserializeFromStream<T>", ex);
            }
            return default(T);
        }

        public static T DeserializeFromStream<T>(System.IO.Stream stream, XmlReaderSettings settings)
        {
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(T));
                // The caller's settings control the reader, including whether disposing it also
                // closes the stream through CloseInput.
                using (XmlReader xmlReader = XmlReader.Create(stream, settings))
                {
                    T returnedValue = (T)ser.Deserialize(xmlReader);
                    xmlReader.Close();
                    return returnedValue;
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.Log("XmlHelper.DeserializeFromStream<T>", ex);
            }
            return default(T);
        }

        public static T DeserializeFromString<T>(string str)
        {
            try
            {
                T returnedValue = default(T);
                // A null or empty string returns default(T) without logging anything.
                if (!String.IsNullOrEmpty(str))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(T));
                    using (TextReader xmlReader = new StringReader(str))
                    {
                        // The StringReader is disposed by the using block once the object has been
                        // read.
                        returnedValue = (T)ser.Deserialize(XmlReader.Create(xmlReader));

                    }
                }
                return returnedValue;
            }
            catch (System.Exception ex)
            {
                // Failures here are logged under the DeserializeFromStream<T> tag.
                ErrorLog.Log("XmlHelper.DeserializeFromStream<T>", ex);
            }
            return default(T);
        }


        public static T DeserializeFromXDocument<T>(XDocument doc)
        {
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(T));
                // Reads only from the root element, so nodes outside it are not seen. A null
                // document, or one without a root, throws NullReferenceException, which is logged
                // before default(T) is returned.
                using (XmlReader xmlReader = doc.Root.CreateReader())
                {
                    return (T)ser.Deserialize(xmlReader);
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.Log("XmlHelper.DeserializeFromXDocument<T>", ex);
            }
            return default(T);
        }
    }
}
