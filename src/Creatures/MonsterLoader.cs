using System;
using System.Collections.Generic;
using System.Xml;
using Battlepaths.Items;

namespace Battlepaths.Creatures
{
    /// <summary>
    /// The monster templates, read once from content/data/monsters.xml and keyed by the id the maps'
    /// creatures layer uses. CreatureManager.CreateMonster copies a template for every monster it
    /// places.
    /// <code>
    /// &lt;monster id="2" name="Goblin" sprite="31" size="Standard" team="BadGuys" hero="False"
    ///          attacksound="goblin-attack" hitsound="goblin-hit" projectile="0" attackspeed="0"&gt;
    ///   &lt;Attributes&gt;&lt;Strength&gt;7&lt;/Strength&gt;...&lt;EXP&gt;15&lt;/EXP&gt;&lt;/Attributes&gt;
    ///   &lt;Drops min="0" max="1" chanceitem="40" chancemagic="10" level="1" quality="7"/&gt;
    ///   &lt;AttackEffect type="Irritation" chance="15" duration="200" power="2" interval="0"/&gt;
    /// &lt;/monster&gt;
    /// </code>
    /// Attributes holds the Attributes.ToXML elements; HPMax, AR, AC, MC and the physical damage
    /// follow from the attributes, the other stats (EXP, AD, Range, resistances, ...) are taken as
    /// given. attackspeed 0 lets the attack speed follow from MC.
    /// </summary>
    public static class MonsterLoader
    {
        public static Dictionary<int, Monster> MonsterPool = LoadFromFile("content/data/monsters.xml");

        private static Dictionary<int, Monster> LoadFromFile(string path)
        {
            Dictionary<int, Monster> pool = new Dictionary<int, Monster>();

            using (XmlReader reader = XmlReader.Create(path))
            {
                while (reader.ReadToFollowing("monster"))
                {
                    using (XmlReader monsterReader = reader.ReadSubtree())
                    {
                        Monster m = ReadMonster(monsterReader);
                        pool.Add(m.CreatureId, m);
                    }
                }
            }

            return pool;
        }

        private static Monster ReadMonster(XmlReader reader)
        {
            reader.Read();

            int id = int.Parse(reader.GetAttribute("id"));
            int spriteId = int.Parse(reader.GetAttribute("sprite"));
            Sizes size = (Sizes)Enum.Parse(typeof(Sizes), reader.GetAttribute("size"));
            string name = reader.GetAttribute("name");
            string team = reader.GetAttribute("team");
            bool isHero = bool.Parse(reader.GetAttribute("hero"));
            string attackSound = reader.GetAttribute("attacksound");
            string hitSound = reader.GetAttribute("hitsound");
            int projectileIndex = int.Parse(reader.GetAttribute("projectile"));
            int attackSpeed = int.Parse(reader.GetAttribute("attackspeed"));

            Attributes baseAtts = new Attributes();
            DropStats dropStats = null;
            List<EnchantmentRecipe> attackEffects = new List<EnchantmentRecipe>();

            ItemLoader.ReadElements(reader, delegate(string element)
            {
                switch (element)
                {
                    case "Attributes":
                        baseAtts.InitFromXML(reader.ReadSubtree());
                        break;
                    case "Drops":
                        dropStats = new DropStats(int.Parse(reader.GetAttribute("min")), int.Parse(reader.GetAttribute("max")),
                            int.Parse(reader.GetAttribute("chanceitem")), int.Parse(reader.GetAttribute("chancemagic")),
                            int.Parse(reader.GetAttribute("level")), int.Parse(reader.GetAttribute("quality")));
                        break;
                    case "AttackEffect":
                        EnchantmentRecipe effect = new EnchantmentRecipe();
                        effect.Type = (EnchantmentRecipeType)Enum.Parse(typeof(EnchantmentRecipeType), reader.GetAttribute("type"));
                        effect.Chance = int.Parse(reader.GetAttribute("chance"));
                        effect.Duration = int.Parse(reader.GetAttribute("duration"));
                        effect.Power = int.Parse(reader.GetAttribute("power"));
                        effect.EffectInterval = int.Parse(reader.GetAttribute("interval"));
                        attackEffects.Add(effect);
                        break;
                }
                return false;
            });

            Monster monster;
            if (isHero)
                monster = new MonsterHero(id, spriteId, size, name, team, baseAtts, dropStats);
            else
                monster = new Monster(id, spriteId, size, name, team, baseAtts, dropStats);

            monster.AttackSound = attackSound;
            monster.HitSound = hitSound;
            monster.ProjectileIndex = projectileIndex;
            if (attackSpeed > 0)
            {
                monster.HasFixedAttackSpeed = true;
                monster.AttackSpeed = attackSpeed;
            }
            foreach (EnchantmentRecipe effect in attackEffects)
            {
                monster.AddAttackEffect(effect, null);
            }

            // Caps the attributes and sets the attack speed, as for every creature whose stats change.
            monster.RecalculateStatsFromBase(false);

            return monster;
        }
    }
}
