/*
 * Holds one media attachment of an RSS item and writes it as an empty enclosure element whose
 * length, type and url attributes come from its properties.
 */
using System;
using System.Xml;

namespace Flow.Common
{
    public class RSSEnclosure
    {
        #region Properties
        public int Length { get; set; }
        public string Type { get; set; }
        public string Url { get; set; }
        #endregion

        #region Methods
        public RSSEnclosure()
        {
            this.Length = 0;
            this.Type = string.Empty;
            this.Url = string.Empty;
        }

        public void Write(XmlTextWriter writer)
        {
            // A null writer writes nothing instead of throwing.
            if (writer != null)
            {
                writer.WriteStartElement("enclosure");
                writer.WriteAttributeString("length", this.Length.ToString());
                writer.WriteAttributeString("type", this.Type);
                writer.WriteAttributeString("url", this.Url);
                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
