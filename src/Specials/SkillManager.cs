using System;
using System.Collections.Generic;
using System.Xml;

namespace Battlepaths.Specials
{
    /// <summary>
    /// The skills a character can learn, read once from content/data/skills.xml:
    /// <code>
    /// &lt;skill id="4" name="Haste" special="Haste" cost="100" passive="False" prerequisite="-1"
    ///        requiredlevel="2" affectingattribute="Speed" description="..."/&gt;
    /// </code>
    /// The id is also the skill's icon in spritesheets/skills.
    /// </summary>
    public static class SkillManager
    {
        #region Fields
        static List<Skill> skills_;
        #endregion

        #region Methods

        static SkillManager()
        {
            skills_ = new List<Skill>();

            using (XmlReader reader = XmlReader.Create("content/data/skills.xml"))
            {
                while (reader.ReadToFollowing("skill"))
                {
                    Skill skill = new Skill();
                    skill.Id = int.Parse(reader.GetAttribute("id"));
                    skill.Name = reader.GetAttribute("name");
                    skill.Special = reader.GetAttribute("special");
                    skill.Description = reader.GetAttribute("description");
                    skill.Cost = int.Parse(reader.GetAttribute("cost"));
                    skill.IsPassive = bool.Parse(reader.GetAttribute("passive"));
                    skill.Prerequisite = int.Parse(reader.GetAttribute("prerequisite"));
                    skill.RequiredLevel = int.Parse(reader.GetAttribute("requiredlevel"));
                    skill.AffectingAttribute = (AffectingAttribute)Enum.Parse(typeof(AffectingAttribute), reader.GetAttribute("affectingattribute"));
                    skills_.Add(skill);
                }
            }
        }

        /// <summary>
        /// Null when no skill has the id.
        /// </summary>
        public static Skill GetSkillById(int id)
        {
            foreach (Skill skill in skills_)
            {
                if (skill.Id == id)
                    return skill;
            }
            return null;
        }

        /// <summary>
        /// A new list of the skills a character of the given level may learn next: the required
        /// level is reached, the skill is not learned yet, and its prerequisite, if any, is.
        /// </summary>
        public static List<Skill> GetLearnableSkillList(int level, List<int> learned)
        {
            List<Skill> learnable = new List<Skill>();
            foreach (Skill skill in skills_)
            {
                if (skill.RequiredLevel <= level && !learned.Contains(skill.Id)
                    && (skill.Prerequisite == -1 || learned.Contains(skill.Prerequisite)))
                {
                    learnable.Add(skill);
                }
            }
            return learnable;
        }

        /// <summary>
        /// The skills in the order of the ids.
        /// </summary>
        public static List<Skill> GetSkillsByIdList(List<int> ids)
        {
            List<Skill> skills = new List<Skill>();
            foreach (int id in ids)
            {
                skills.Add(GetSkillById(id));
            }
            return skills;
        }
        #endregion
    }
}
