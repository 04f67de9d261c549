/*
 * Defines an enchantable item that also carries one Special, which the copy constructor carries
 * over and ToXML writes into the item's XML.
 */
using System.Text;
using System.Xml;

using BpEngine;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Battlepaths.Items;
using Battlepaths.Util;
using Battlepaths.Specials;

namespace Battlepaths.Items
{
    public class SingleUseItem : EnchantableItem
    {
        public SingleUseItem()
            : base()
        {
        }

        public SingleUseItem(SingleUseItem toCopy)
            : base(toCopy)
        {
            Special = toCopy.Special;
        }

        public Special Special { get; set; }

        public override string ToXML()
        {
            // The Special element is built as a separate fragment and then passed to the base
            // serializer, which receives an empty string when there is no Special.
            StringBuilder specialSection = new StringBuilder();
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            // Leaving out the XML declaration keeps the fragment free of a header, so it can sit
            // inside the item's own XML.
            writerSettings.OmitXmlDeclaration = true;

            using (XmlWriter writer = XmlWriter.Create(specialSection, writerSettings))
            {
                if (this.Special != null)
                {
                    // The raw newline puts the Special element on its own line in the output.
                    writer.WriteRaw("\n");
                    writer.WriteStartElement("Special");
                    {
                        writer.WriteAttributeString("name", this.Special.Name);
                    }
                    writer.WriteEndElement();
                }
            }

            // The fragment is read only after the using block has disposed the writer, so the
            // element has been flushed into the StringBuilder.
            return base.ToXML(specialSection.ToString());
        }
    }
}
