/*
 * Holds one creature's integer combat attributes as public fields. Its constructors build an
 * all-zero set, a set from explicit values, a set with one value in every field, or a copy.
 * Operator + adds two sets field by field, and operator % scales one set by another read as
 * percentages. ToString renders labelled text, ToXML renders tag fragments, and IsZero reports
 * whether every field is zero.
 */
using System;
using System.Text;

namespace Battlepaths.Creatures
{
    public class Stats
    {
        public int AC;
        public int AD;
        public int AR; //Accuracy Rating

        public int ChanceCritical;
        public int CurseRes;

        public int DmgMin;
        public int DmgMax;

        public int EXP;
        public int HP;
        public int HPMax;

        public int MagicDmgMin;
        public int MagicDmgMax;

        public int MagicRes;

        public int MC; //Movement Cost
        public int MF; //Magic Find Modifier

        public int PhysicalRes;
        public int PiercingDmgMin;
        public int PiercingDmgMax;

        public int PoisonRes;
        public int Range;

        public int SRBonus;

        /// <summary>
        /// All fields end up zero; MagicDmgMin and MagicDmgMax are not assigned here but keep the
        /// zero default of int fields.
        /// </summary>
        public Stats()
        {
            AC = AD = AR = 0;
            CurseRes = 0;
            ChanceCritical = 0;
            DmgMin = DmgMax = 0;
            EXP = 0;
            HP = HPMax = 0;
            MagicRes = 0;
            MC = 0;
            MF = 0;
            PhysicalRes = 0;
            PiercingDmgMin = 0;
            PiercingDmgMax = 0;
            PoisonRes = 0;
            Range = 0;
            SRBonus = 0;
        }
        /// <summary>
        /// Argument order differs from the order of assignment below: the magic damage pair follows
        /// the physical pair, the piercing pair comes before xp, and mar (MagicRes) comes before
        /// mc. Positional callers must follow this signature.
        /// </summary>
        public Stats(int ac, int ad, int ar, int cc, int cres, int dmin, int dmax, int mdmin, int mdmax, int pdmin, int pdmax, int xp, int hp, int hpmax, int mar, int mc, int mf, int poir, int phr, int rng, int sr)
        {
            AC = ac;
            AD = ad;
            AR = ar;
            ChanceCritical = cc;
            CurseRes = cres;
            DmgMin = dmin;
            DmgMax = dmax;
            EXP = xp;
            HP = hp;
            HPMax = hpmax;
            MagicDmgMin = mdmin;
            MagicDmgMax = mdmax;
            MagicRes = mar;
            MC = mc;
            MF = mf;
            PoisonRes = poir;
            PhysicalRes = phr;
            PiercingDmgMin = pdmin;
            PiercingDmgMax = pdmax;
            Range = rng;
            SRBonus = sr;
        }
        /// <summary>
        /// Sets every field to the same value; new Stats(100) works as an identity for the %
        /// operator, because x * 100 / 100 == x.
        /// </summary>
        public Stats(int value)
        {
            AC = AD = AR = value;
            ChanceCritical = CurseRes = DmgMin = DmgMax = value;
            EXP = HP = HPMax = value;
            MagicDmgMin = MagicDmgMax = MagicRes = value;
            MC = MF = PhysicalRes = value;
            PiercingDmgMin = PiercingDmgMax = PoisonRes = value;
            Range = value;
            SRBonus = value;
        }
        /// <summary>
        /// Copies every field one by one; since all fields are ints, later changes to either object
        /// do not affect the other.
        /// </summary>
        public Stats(Stats toCopy)
        {
            AC = toCopy.AC;
            AD = toCopy.AD;
            AR = toCopy.AR;
            ChanceCritical = toCopy.ChanceCritical;
            CurseRes = toCopy.CurseRes;
            DmgMin = toCopy.DmgMin;
            DmgMax = toCopy.DmgMax;
            EXP = toCopy.EXP;
            HP = toCopy.HP;
            HPMax = toCopy.HPMax;
            MagicDmgMin = toCopy.MagicDmgMin;
            MagicDmgMax = toCopy.MagicDmgMax;
            MagicRes = toCopy.MagicRes;
            MC = toCopy.MC;
            MF = toCopy.MF;
            PoisonRes = toCopy.PoisonRes;
            PhysicalRes = toCopy.PhysicalRes;
            PiercingDmgMin = toCopy.PiercingDmgMin;
            PiercingDmgMax = toCopy.PiercingDmgMax;
            Range = toCopy.Range;
            SRBonus = toCopy.SRBonus;
        }
        /// <summary>
        /// Each damage pair prints as a range, for example DmgMin 3 and DmgMax 7 give "Physical
        /// Damage: 3-7".
        /// </summary>
        public override string ToString()
        {
            return "AC: " + AC.ToString() +
                "\nAD: " + AD.ToString() +
                "\nAR: " + AR.ToString() +
                "\nChance Critical: " + ChanceCritical.ToString() +
                "\nCurse Resistance: " + CurseRes.ToString() +
                "\nPhysical Damage: " + DmgMin.ToString() + "-" + DmgMax.ToString() +
                "\nPiercing Damage: " + PiercingDmgMin.ToString() + "-" + PiercingDmgMax.ToString() +
                "\nExperience: " + EXP.ToString() +
                "\nHitpoints: " + HP.ToString() +
                "\nHPMax: " + HPMax.ToString() +
                "\nMagic Damage: " + MagicDmgMin.ToString() + "-" + MagicDmgMax.ToString() +
                "\nMagical Resistance: " + MagicRes.ToString() +
                "\nMovement Cost: " + MC.ToString() +
                "\nMagic Find Modifier: " + MF.ToString() +
                "\nPoison Resistance: " + PoisonRes.ToString() +
                "\nPhysical Resistance: " + PhysicalRes.ToString() +
                "\nRange: " + Range.ToString() +
                "\nSpecial Regeneration: " + SRBonus.ToString();
        }
        /// <summary>
        /// Returns child elements with no root element, each one starting with a newline. Unless
        /// writeAll is true, a field is written only when it is greater than zero, so zero and
        /// negative values are dropped, and a set with no positive field returns an empty string.
        /// Some tag names differ from the field names: SRBonus is written as SR, and the magic and
        /// piercing pairs as DmgMagicalLow/High and DmgPiercingLow/High.
        /// </summary>
        public string ToXML(bool writeAll)
        {
            StringBuilder xml = new StringBuilder();
            if (AC > 0 || writeAll)
                xml.Append("\n<AC>" + AC.ToString() + "</AC>");
            if (AD > 0 || writeAll)
                xml.Append("\n<AD>" + AD.ToString() + "</AD>");
            if (AR > 0 || writeAll)
                xml.Append("\n<AR>" + AR.ToString() + "</AR>");
            if (ChanceCritical > 0 || writeAll)
                xml.Append("\n<ChanceCritical>" + ChanceCritical.ToString() + "</ChanceCritical>");
            if (EXP > 0 || writeAll)
                xml.Append("\n<EXP>" + EXP.ToString() + "</EXP>");
            if (HP > 0 || writeAll)
                xml.Append("\n<HP>" + HP.ToString() + "</HP>");
            if (HPMax > 0 || writeAll)
                xml.Append("\n<HPMax>" + HPMax.ToString() + "</HPMax>");
            if (MC > 0 || writeAll)
                xml.Append("\n<MC>" + MC.ToString() + "</MC>");
            if(MF > 0 || writeAll)
                xml.Append("\n<MF>" + MF.ToString() + "</MF>");
            if (Range > 0 || writeAll)
                xml.Append("\n<Range>" + Range.ToString() + "</Range>");
            if (SRBonus > 0 || writeAll)
                xml.Append("\n<SR>" + SRBonus.ToString() + "</SR>");

            if(CurseRes > 0 || writeAll)
                xml.Append("\n<CurseRes>" + CurseRes.ToString() + "</CurseRes>");
            if (MagicRes > 0 || writeAll)
                xml.Append("\n<MagicRes>" + MagicRes.ToString() + "</MagicRes>");
            if (PhysicalRes > 0 || writeAll)
                xml.Append("\n<PhysicalRes>" + PhysicalRes.ToString() + "</PhysicalRes>");
            if (PoisonRes > 0 || writeAll)
                xml.Append("\n<PoisonRes>" + PoisonRes.ToString() + "</PoisonRes>");
            if (MagicDmgMin > 0 || writeAll)
                xml.Append("\n<DmgMagicalLow>" + MagicDmgMin.ToString() + "</DmgMagicalLow>");
            if (MagicDmgMax > 0 || writeAll)
                xml.Append("\n<DmgMagicalHigh>" + MagicDmgMax.ToString() + "</DmgMagicalHigh>");
            if (PiercingDmgMin > 0 || writeAll)
                xml.Append("\n<DmgPiercingLow>" + PiercingDmgMin.ToString() + "</DmgPiercingLow>");
            if (PiercingDmgMax > 0 || writeAll)
                xml.Append("\n<DmgPiercingHigh>" + PiercingDmgMax.ToString() + "</DmgPiercingHigh>");

            return xml.ToString();
        }
        /// <summary>
        /// True only when all 21 fields equal zero; a negative value in any field makes it false.
        /// </summary>
        public bool IsZero()
        {
            return AC == 0 &&
            AD == 0 &&
            AR == 0 &&
            ChanceCritical == 0 &&
            CurseRes == 0 &&
            DmgMin == 0 &&
            DmgMax == 0 &&
            EXP == 0 &&
            HP == 0 &&
            HPMax == 0 &&
            MagicDmgMin == 0 &&
            MagicDmgMax == 0 &&
            MagicRes == 0 &&
            MC == 0 &&
            MF == 0 &&
            PhysicalRes == 0 &&
            PiercingDmgMin == 0 &&
            PiercingDmgMax == 0 &&
            PoisonRes == 0 &&
            Range == 0 &&
            SRBonus == 0f;
        }


        /// <summary>
        /// Builds a new Stats and leaves both operands unchanged. A null operand throws a
        /// NullReferenceException on the first field access. Sums wrap on int overflow in the
        /// default unchecked context.
        /// </summary>
        public static Battlepaths.Creatures.Stats operator +(Battlepaths.Creatures.Stats a, Battlepaths.Creatures.Stats b)
        {
            Battlepaths.Creatures.Stats result = new Stats();
            result.AC = a.AC + b.AC;
            result.AD = a.AD + b.AD;
            result.AR = a.AR + b.AR;

            result.ChanceCritical = a.ChanceCritical + b.ChanceCritical;
            result.CurseRes = a.CurseRes + b.CurseRes;

            result.DmgMin = a.DmgMin + b.DmgMin;
            result.DmgMax = a.DmgMax + b.DmgMax;

            result.EXP = a.EXP + b.EXP;
            result.HP = a.HP + b.HP;
            result.HPMax = a.HPMax + b.HPMax;
            result.MagicDmgMin = a.MagicDmgMin + b.MagicDmgMin;
            result.MagicDmgMax = a.MagicDmgMax + b.MagicDmgMax;

            result.MagicRes = a.MagicRes + b.MagicRes;

            result.MC = a.MC + b.MC;
            result.MF = a.MF + b.MF;

            result.PoisonRes = a.PoisonRes + b.PoisonRes;
            result.PhysicalRes = a.PhysicalRes + b.PhysicalRes;

            result.PiercingDmgMin = a.PiercingDmgMin + b.PiercingDmgMin;
            result.PiercingDmgMax = a.PiercingDmgMax + b.PiercingDmgMax;

            result.Range = a.Range + b.Range;
            result.SRBonus = a.SRBonus + b.SRBonus;
            return result;
        }
        /// <summary>
        /// Computes a.X * b.X / 100 for each field, so either operand can act as the percentage,
        /// for example DmgMax 37 % 150 gives 37 * 150 / 100 = 5550 / 100 = 55. The product is
        /// formed before the division, so large values can overflow. Integer division truncates
        /// toward zero, so -7 % 50 gives -350 / 100 = -3.
        /// </summary>
        public static Battlepaths.Creatures.Stats operator %(Battlepaths.Creatures.Stats a, Battlepaths.Creatures.Stats b)
        {
            Battlepaths.Creatures.Stats result = new Stats();
            result.AC = a.AC * b.AC / 100;
            result.AD = a.AD * b.AD / 100;
            result.AR = a.AR * b.AR / 100;

            result.ChanceCritical = a.ChanceCritical * b.ChanceCritical / 100;
            result.CurseRes = a.CurseRes * b.CurseRes / 100;

            result.DmgMin = a.DmgMin * b.DmgMin / 100;
            result.DmgMax = a.DmgMax * b.DmgMax / 100;

            result.EXP = a.EXP * b.EXP / 100;
            result.HP = a.HP * b.HP / 100;
            result.HPMax = a.HPMax * b.HPMax / 100;
            result.MagicDmgMin = a.MagicDmgMin * b.MagicDmgMin / 100;
            result.MagicDmgMax = a.MagicDmgMax * b.MagicDmgMax / 100;

            result.MagicRes = a.MagicRes * b.MagicRes / 100;

            result.MC = a.MC * b.MC / 100;
            result.MF = a.MF * b.MF / 100;

            result.PoisonRes = a.PoisonRes * b.PoisonRes / 100;
            result.PhysicalRes = a.PhysicalRes * b.PhysicalRes / 100;

            result.PiercingDmgMin = a.PiercingDmgMin * b.PiercingDmgMin / 100;
            result.PiercingDmgMax = a.PiercingDmgMax * b.PiercingDmgMax / 100;

            result.Range = a.Range * b.Range / 100;
            result.SRBonus = a.SRBonus * b.SRBonus / 100;
            return result;
        }
    }
}
