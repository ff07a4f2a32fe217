/*
 * Builds an RSS 2.0 feed. The channel metadata properties and the list of RSSItem objects are
 * written as UTF-8 XML to a stream supplied by the caller in a single Write call, and each item
 * writes its own element. Options control indentation, a lastBuildDate element and an Atom self
 * link.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Flow.Common
{
    public class RSSWriter
    {   
        #region Properties (Channel Element)

        /// <summary>
        /// The name of the channel
        /// </summary>
        public string Title { get; set; }
        public string Base { get; set; }
        public string Link { get; set; }
        public string Generator { get; set; }
        public System.DateTime LastBuildDate { get; set; }
        public string Docs { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string Language { get; set; }
      #endregion

        #region Properties (Items Collection)

        public List<RSSItem> Items { get; set; }

        #endregion

        public bool PrettyPrint { get; set; }
        public bool AddTimeStamp { get; set; }
        public bool AddAtomLink { get; set; }

        /// <summary>
        /// The defaults produce a valid empty channel. LastBuildDate starts at DateTime.MinValue,
        /// so set it before turning on AddTimeStamp.
        /// </summary>
        public RSSWriter()
        {
            this.Title = string.Empty;
            this.Base = string.Empty;
            this.Link = string.Empty;
            this.Generator = "BLADE";
            this.LastBuildDate = System.DateTime.MinValue;
            this.Docs = string.Empty;
            this.Description = string.Empty;
            this.Category = string.Empty;
            this.Language = "en-us";
            this.Items = new List<RSSItem>();
            this.PrettyPrint = false;
            this.AddTimeStamp = false;
            this.AddAtomLink = false;
        }

        public  void Write(Stream outputStream)
        {
            // Disposing the XmlTextWriter at the end of this block also closes the stream passed
            // in, so the caller cannot write to that stream afterwards.
            using (XmlTextWriter writer = new XmlTextWriter(outputStream, Encoding.UTF8))
            {
                if (this.PrettyPrint)
                    writer.Formatting = Formatting.Indented;

                writer.WriteStartDocument();
                writer.WriteStartElement("rss");
                writer.WriteAttributeString("version", "2.0");
                // The atom namespace is declared on the rss element so that the atom:link written
                // inside channel has a bound prefix. Both steps depend on AddAtomLink being true.
                if (this.AddAtomLink)
                {
                    writer.WriteAttributeString("xmlns:atom", "http://www.w3.org/2005/Atom");
                }
                if (!string.IsNullOrEmpty(this.Base))
                    writer.WriteAttributeString("xml:base", this.Base);

                writer.WriteStartElement("channel");

                if (this.AddAtomLink)
                {
                    writer.WriteStartElement("atom:link");
                    // The self link reuses Link, the same value that goes into the channel's link
                    // element.
                    writer.WriteAttributeString("href", this.Link);
                    writer.WriteAttributeString("rel", "self");
                    writer.WriteAttributeString("type", "application/rss+xml");
                    writer.WriteEndElement();
                }

                writer.WriteElementString("title", this.Title);
                writer.WriteElementString("description", this.Description);
                writer.WriteElementString("link", this.Link);
                writer.WriteElementString("language", this.Language);
                writer.WriteElementString("docs", this.Docs);
                writer.WriteElementString("generator", this.Generator);
                writer.WriteElementString("category", this.Category);
                // Without AddTimeStamp no lastBuildDate element is written, and LastBuildDate is
                // ignored.
                if (this.AddTimeStamp)
                {
                    writer.WriteElementString("lastBuildDate", DateTimeHelper.ToRfc822(this.LastBuildDate));
                }

                // Write the Items
                foreach (RSSItem item in Items)
                    item.Write(writer);

                writer.WriteEndElement();//channel

                writer.WriteEndElement();//rss
                writer.WriteEndDocument();

                // Closing flushes the rest of the document to the stream before the using block
                // ends.
                writer.Close();
            }
        }
    }
}
