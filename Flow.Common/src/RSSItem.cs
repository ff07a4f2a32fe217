/*
 * Holds one RSS item and writes it as an item element, followed by its enclosures, through the
 * XmlTextWriter that RSSWriter passes in. Title, description, guid and pubDate are always written,
 * even when empty; link, source and author are written only when non-empty.
 */
using System.Collections.Generic;
using System.Xml;

namespace Flow.Common
{
    /// <summary>
    /// Encapsulates a RSS Item
    /// </summary>
    public class RSSItem
    {
        #region Properties

        public string Title { get; set; }
        public string Link { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public string Guid { get; set; }
        public string Source { get; set; }

        public string SourceUrl { get; set; }
        public System.Nullable<System.DateTime> PubDate { get; set; }
        public List<RSSEnclosure> Enclosures { get; set; }

        #endregion

        /// <summary>
        /// Source and SourceUrl stay null and PubDate stays unset. Write skips a null Source and
        /// writes an empty pubDate in that case.
        /// </summary>
        public RSSItem()
        {
            Title = string.Empty;
            Link = string.Empty;
            Description = string.Empty;
            Author = string.Empty;
            Guid = string.Empty;
            Enclosures = new List<RSSEnclosure>();
        }

        public void Write(XmlTextWriter writer)
        {
            if (writer != null)
            {
                writer.WriteStartElement("item");

                writer.WriteElementString("title", this.Title);
                if(!string.IsNullOrEmpty(this.Link))
                    writer.WriteElementString("link", this.Link);

                writer.WriteElementString("description", Description);

                writer.WriteStartElement("guid");
                // The guid is marked as not a permalink, so feed readers treat it only as an
                // identifier and not as a URL.
                writer.WriteAttributeString("isPermaLink", "false");
                writer.WriteString(this.Guid);
                writer.WriteEndElement();
                // RSS 2.0 expects RFC 822 dates, so the value goes through
                // DateTimeHelper.ToRfc822.
                writer.WriteElementString("pubDate", PubDate.HasValue ? DateTimeHelper.ToRfc822(PubDate.Value) : string.Empty);
                if (!string.IsNullOrEmpty(this.Source))
                {
                    writer.WriteStartElement("source");
                    // SourceUrl is written only as an attribute of a non-empty Source.
                    writer.WriteAttributeString("url", this.SourceUrl);
                    writer.WriteString(this.Source);
                    writer.WriteEndElement();
                }
                if(!string.IsNullOrEmpty(this.Author))
                    writer.WriteElementString("author", this.Author);

                // Write the media <enclosures>
                foreach (RSSEnclosure enclosure in Enclosures)
                    enclosure.Write(writer);

                writer.WriteEndElement();//Item  
            }
        }    
    }
}
