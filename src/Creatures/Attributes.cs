using System.Text;
using System.Xml;
using Battlepaths.Screens;
using Battlepaths.Screens.Drawers;
using Battlepaths.Items;
using Battlepaths.Objects;
using Battlepaths.Util;
using Battlepaths.Sound;

namespace Battlepaths.Creatures
{
    public enum AttributeIncrease
    {
        None,
        Strength,
        Endurance,
        Dexterity,
        Speed,
        Willpower,
    }

    public enum AttributeFocus
    {
        Power,
        Agility,
        Damage,
        Mind,
        Balanced,
        Unfocused
    }

    /// <summary>
    /// The five attributes of a creature plus its level, base hitpoints and base weapon damage,
    /// and the Stats that follow from them. Instances are combined with + and % into new
    /// instances, like Stats; both operators work on the nine attribute values only and keep a copy
    /// of the left operand's Stats, because Creature.RecalculateStatsFromBase adds the Stats of
    /// enchantments and items in a later step of its own.
    /// </summary>
    public class Attributes
    {
        public int Strength { get; set; }
        public int Endurance { get; set; }
        public int Dexterity { get; set; }
        public int Speed { get; set; }
        public int Willpower { get; set; }
        public int Level { get; set; }
        public int HpBase { get; set; }
        public int DmgBaseMin { get; set; }
        public int DmgBaseMax { get; set; }
        public Stats Stats { get; set; }

        public Attributes()
        {
            Stats = new Stats();
        }

        public Attributes(int strength, int endurance, int dexterity, int speed, int willpower, int level, int hpBase, int dmgBaseMin, int dmgBaseMax)
        {
            Strength = strength;
            Endurance = endurance;
            Dexterity = dexterity;
            Speed = speed;
            Willpower = willpower;
            Level = level;
            HpBase = hpBase;
            DmgBaseMin = dmgBaseMin;
            DmgBaseMax = dmgBaseMax;
            Stats = new Stats();
        }

        /// <summary>
        /// Sets every value, the Stats included, to the same number. new Attributes(100) used as
        /// the right operand of % returns a copy with all values unchanged.
        /// </summary>
        public Attributes(int allValues)
            : this(allValues, allValues, allValues, allValues, allValues, allValues, allValues, allValues, allValues)
        {
            Stats = new Stats(allValues);
        }

        /// <summary>
        /// Copies every value and the Stats, so changes to the copy never reach toCopy.
        /// </summary>
        public Attributes(Attributes toCopy)
        {
            Strength = toCopy.Strength;
            Endurance = toCopy.Endurance;
            Dexterity = toCopy.Dexterity;
            Speed = toCopy.Speed;
            Willpower = toCopy.Willpower;
            Level = toCopy.Level;
            HpBase = toCopy.HpBase;
            DmgBaseMin = toCopy.DmgBaseMin;
            DmgBaseMax = toCopy.DmgBaseMax;
            Stats = new Stats(toCopy.Stats);
        }

        /// <summary>
        /// Sets the stats that follow from the attributes, as the help pages describe them:
        /// Endurance raises Hitpoints, Dexterity Attack Rating and Armor Class, Speed lowers the
        /// Movement Cost and Strength raises the physical damage of the base damage. HP is filled up
        /// to the new HPMax. All other stats (AD, resistances, EXP, Range, ...) are left as they are.
        /// Example: Endurance 11, HpBase 120 gives HPMax 175; Dexterity 8 at level 1 gives AR 17
        /// and AC 9; Speed 8 gives MC 54; Strength 10 and base damage 2-5 give 3-7.
        /// </summary>
        public void calculateResultingStats()
        {
            Stats.HPMax = HpBase + 5 * Endurance;
            Stats.HP = Stats.HPMax;
            Stats.AR = 2 * Dexterity + Level;
            Stats.AC = Dexterity + Level;
            Stats.MC = 70 - 2 * Speed;
            Stats.DmgMin = DmgBaseMin + DmgBaseMin * Strength / 20;
            Stats.DmgMax = DmgBaseMax + DmgBaseMax * Strength / 20;
        }

        /// <summary>
        /// Reads the elements written by ToXML, in any order; elements it does not know are
        /// skipped. Values that are missing keep their current value.
        /// </summary>
        public void InitFromXML(XmlReader reader)
        {
            reader.Read();
            while (!reader.EOF)
            {
                // The element around the values (Attributes, Enchantment) is stepped over.
                if (reader.NodeType == XmlNodeType.Element && reader.Depth > 0 && !reader.IsEmptyElement)
                {
                    string name = reader.Name;
                    SetValue(name, reader.ReadElementContentAsInt());
                }
                else
                {
                    reader.Read();
                }
            }
        }

        private void SetValue(string name, int value)
        {
            switch (name)
            {
                case "Strength": Strength = value; break;
                case "Endurance": Endurance = value; break;
                case "Dexterity": Dexterity = value; break;
                case "Speed": Speed = value; break;
                case "Willpower": Willpower = value; break;
                case "Level": Level = value; break;
                case "HpBase": HpBase = value; break;
                case "DmgBaseMin": DmgBaseMin = value; break;
                case "DmgBaseMax": DmgBaseMax = value; break;
                // The stat tags are the ones Stats.ToXML writes.
                case "AC": Stats.AC = value; break;
                case "AD": Stats.AD = value; break;
                case "AR": Stats.AR = value; break;
                case "ChanceCritical": Stats.ChanceCritical = value; break;
                case "EXP": Stats.EXP = value; break;
                case "HP": Stats.HP = value; break;
                case "HPMax": Stats.HPMax = value; break;
                case "MC": Stats.MC = value; break;
                case "MF": Stats.MF = value; break;
                case "Range": Stats.Range = value; break;
                case "SR": Stats.SRBonus = value; break;
                case "CurseRes": Stats.CurseRes = value; break;
                case "MagicRes": Stats.MagicRes = value; break;
                case "PhysicalRes": Stats.PhysicalRes = value; break;
                case "PoisonRes": Stats.PoisonRes = value; break;
                case "DmgMagicalLow": Stats.MagicDmgMin = value; break;
                case "DmgMagicalHigh": Stats.MagicDmgMax = value; break;
                case "DmgPiercingLow": Stats.PiercingDmgMin = value; break;
                case "DmgPiercingHigh": Stats.PiercingDmgMax = value; break;
            }
        }

        /// <summary>
        /// One element per value, each on its own line, without a surrounding element. A value is
        /// written only when it is not zero, unless writeAll is set. The Stats follow only when
        /// writeStats is set, and are written by Stats.ToXML(writeAll), which leaves out values of
        /// zero and below.
        /// </summary>
        public string ToXML(bool writeStats, bool writeAll)
        {
            StringBuilder xml = new StringBuilder();
            AppendValue(xml, "Strength", Strength, writeAll);
            AppendValue(xml, "Endurance", Endurance, writeAll);
            AppendValue(xml, "Dexterity", Dexterity, writeAll);
            AppendValue(xml, "Speed", Speed, writeAll);
            AppendValue(xml, "Willpower", Willpower, writeAll);
            AppendValue(xml, "Level", Level, writeAll);
            AppendValue(xml, "HpBase", HpBase, writeAll);
            AppendValue(xml, "DmgBaseMin", DmgBaseMin, writeAll);
            AppendValue(xml, "DmgBaseMax", DmgBaseMax, writeAll);
            if (writeStats)
                xml.Append(Stats.ToXML(writeAll));
            return xml.ToString();
        }

        private static void AppendValue(StringBuilder xml, string tag, int value, bool writeAll)
        {
            if (value != 0 || writeAll)
                xml.Append("\n<" + tag + ">" + value.ToString() + "</" + tag + ">");
        }

        /// <summary>
        /// Adds the nine values field by field into a new instance; the Stats are a copy of a's.
        /// </summary>
        public static Attributes operator +(Attributes a, Attributes b)
        {
            Attributes result = new Attributes(a);
            result.Strength = a.Strength + b.Strength;
            result.Endurance = a.Endurance + b.Endurance;
            result.Dexterity = a.Dexterity + b.Dexterity;
            result.Speed = a.Speed + b.Speed;
            result.Willpower = a.Willpower + b.Willpower;
            result.Level = a.Level + b.Level;
            result.HpBase = a.HpBase + b.HpBase;
            result.DmgBaseMin = a.DmgBaseMin + b.DmgBaseMin;
            result.DmgBaseMax = a.DmgBaseMax + b.DmgBaseMax;
            return result;
        }

        /// <summary>
        /// Scales by percent like Stats' %: each of the nine values becomes a * b / 100 with
        /// integer division, so Strength 11 % 150 gives 16. The Stats are a copy of a's.
        /// </summary>
        public static Attributes operator %(Attributes a, Attributes b)
        {
            Attributes result = new Attributes(a);
            result.Strength = a.Strength * b.Strength / 100;
            result.Endurance = a.Endurance * b.Endurance / 100;
            result.Dexterity = a.Dexterity * b.Dexterity / 100;
            result.Speed = a.Speed * b.Speed / 100;
            result.Willpower = a.Willpower * b.Willpower / 100;
            result.Level = a.Level * b.Level / 100;
            result.HpBase = a.HpBase * b.HpBase / 100;
            result.DmgBaseMin = a.DmgBaseMin * b.DmgBaseMin / 100;
            result.DmgBaseMax = a.DmgBaseMax * b.DmgBaseMax / 100;
            return result;
        }
    }
}
