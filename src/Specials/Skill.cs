/*
 * Holds a skill's data and maps the value of its governing attribute to a power level of 1 to 3
 * using two thresholds. GetSpecial uses that level to look up the skill's effect by name, adding a
 * " Level n" suffix only for active skills.
 */
using Battlepaths.Creatures;

namespace Battlepaths.Specials
{
	public class Skill
	{
		public AffectingAttribute AffectingAttribute;
		public int Cost { get; set; }
		public string Description { get; set; }
		public int Id { get; set; }
		public bool IsPassive { get; set; }
		public string Name { get; set; }
		public int Prerequisite { get; set; } // Id of the special that should be learned before this one, -1 is none
		public int RequiredLevel { get; set; }
		public string Special { get; set; } // Effect of the skill

		public int GetPowerLevel(Attributes atts)
		{
			int ofAttribute = 0;
			int powerLevel = 1;
			switch (AffectingAttribute)
			{
				case AffectingAttribute.Strength: ofAttribute = atts.Strength;  break;
				case AffectingAttribute.Endurance: ofAttribute = atts.Endurance; break;
				case AffectingAttribute.Dexterity: ofAttribute = atts.Dexterity; break;
				case AffectingAttribute.Speed: ofAttribute = atts.Speed; break;
			}
			// The level 3 check runs after level 2, so meeting both thresholds yields 3; an
			// attribute outside the four cases leaves ofAttribute at 0.
			if (ofAttribute >= Constants.SpecialPowerLevel2Threshold)
				powerLevel = 2;
			if (ofAttribute >= Constants.SpecialPowerLevel3Threshold)
				powerLevel = 3;
			return powerLevel;
		}

		public Special GetSpecial(Attributes atts)
		{
			int powerLevel = GetPowerLevel(atts);
			if (IsPassive)
				return SpecialsManager.GetSpecialByName(Special);
			else
				return SpecialsManager.GetSpecialByName(Special + " Level " + powerLevel);
		}
	}
}
