using System;
using System.Text;
using System.Xml;
using Battlepaths.Creatures;
using Battlepaths.Util;

namespace Battlepaths.Items
{
    /// <summary>
    /// A named, usually timed change of a creature's attributes and stats. Creature adds the
    /// attribute values with Attributes' + (or as percentages when ValuesInPercent is set) and the
    /// Stats once TimeToEffect has run out. Duration and TimeToEffect count down in time units;
    /// with an EffectInterval the Stats.HP of Healing, Poison and Regenerate enchantments is applied
    /// once per interval.
    /// </summary>
    public class Enchantment : Attributes
    {
        public bool CreatedFromRecipe { get; set; }
        public int Duration { get; set; }
        public int EffectInterval { get; set; }
        public int InitialAnimationId { get; set; }
        public bool IsStacking { get; set; }
        public string Name { get; set; }
        public Animatable SlotAnimation { get; set; }
        public int SlotGraphicId { get; set; }
        public string SoundEffect { get; set; }
        public object Source { get; set; }
        public int TimeToEffect { get; set; }
        public bool ValuesInPercent { get; set; }

        public Enchantment()
            : base()
        {
        }

        /// <summary>
        /// Sets every attribute and stat to allValues: 100 for percentage enchantments, so that
        /// only the values set afterwards change anything, 0 for flat ones.
        /// </summary>
        public Enchantment(int allValues)
            : base(allValues)
        {
        }

        /// <summary>
        /// Copies values, Stats and settings. SlotAnimation and Source are shared with toCopy.
        /// </summary>
        public Enchantment(Enchantment toCopy)
            : base(toCopy)
        {
            CreatedFromRecipe = toCopy.CreatedFromRecipe;
            Duration = toCopy.Duration;
            EffectInterval = toCopy.EffectInterval;
            InitialAnimationId = toCopy.InitialAnimationId;
            IsStacking = toCopy.IsStacking;
            Name = toCopy.Name;
            SlotAnimation = toCopy.SlotAnimation;
            SlotGraphicId = toCopy.SlotGraphicId;
            SoundEffect = toCopy.SoundEffect;
            Source = toCopy.Source;
            TimeToEffect = toCopy.TimeToEffect;
            ValuesInPercent = toCopy.ValuesInPercent;
        }

        /// <summary>
        /// Writes an Enchantment element with the settings as attributes and the non-zero values
        /// (Stats included) as child elements; ItemLoader reads it back. SoundEffect is left out
        /// when it is null. Source, SlotAnimation and CreatedFromRecipe are not saved.
        /// </summary>
        public string ToXML()
        {
            StringBuilder result = new StringBuilder();
            XmlWriterSettings xwSettings = new XmlWriterSettings();
            xwSettings.OmitXmlDeclaration = true;

            using (XmlWriter writer = XmlWriter.Create(result, xwSettings))
            {
                writer.WriteRaw("\n");
                writer.WriteStartElement("Enchantment");
                writer.WriteAttributeString("name", Name);
                writer.WriteAttributeString("duration", Duration.ToString());
                writer.WriteAttributeString("effectinterval", EffectInterval.ToString());
                writer.WriteAttributeString("timetoeffect", TimeToEffect.ToString());
                writer.WriteAttributeString("valuesinpercent", ValuesInPercent.ToString());
                writer.WriteAttributeString("isstacking", IsStacking.ToString());
                writer.WriteAttributeString("initialanimationid", InitialAnimationId.ToString());
                writer.WriteAttributeString("slotgraphicid", SlotGraphicId.ToString());
                if (SoundEffect != null)
                    writer.WriteAttributeString("soundeffect", SoundEffect);
                writer.WriteRaw(base.ToXML(true, false));
                writer.WriteRaw("\n");
                writer.WriteEndElement();
            }

            return result.ToString();
        }
    }
}
