/*
 * Builds a checkpoint object that, when constructed, randomly picks one of several stat-boosting
 * enchantments, a matching sprite and a heal fraction. The first interaction while unused plays a
 * sound, switches to a still frame, grants the enchantment unless the creature already has one of
 * that name, heals the creature by a share of its maximum HP and marks the obelisk used; later
 * interactions do nothing here. GenerateRandomObelisk must run before the Animation is created,
 * since the animation uses the sprite it chooses.
 */
using Battlepaths.Creatures;
using Battlepaths.Items;
using Battlepaths.Sound;
using Battlepaths.Util;
using System;

namespace Battlepaths.Objects
{
    public class Obelisk : ObjectBase
    {
        /// <summary>
        /// The one enchantment instance this obelisk hands out, named after the chosen case.
        /// </summary>
        private Enchantment enchantment_;
        private int spriteId_;
        /// <summary>
        /// Multiplier applied to the creature's maximum HP when healing.
        /// </summary>
        private float healPercentage_;

        public Obelisk(int flag, Playfield playfield, IntTupel position)
            : base(flag, playfield, position)
        {
            Type = ObjectType.Checkpoint;
            GenerateRandomObelisk();
            Animation = new Animatable(0, 100, 4, spriteId_, objectSpriteSheet, false, true, null);
            Animation.ExpandY = 1;
        }

        public override void Interact(Creature c)
        {
            base.Interact(c);

            if (!used_)
            {
                SfxMaster.PlaySound("obelisk");
                Animation.Change(0, 0, 1, spriteId_, objectSpriteSheet, false);
                // The name check keeps a creature from stacking the same boost; the heal below
                // still happens either way.
                if (!c.HasEnchantment(this.enchantment_.Name))
                {
                    c.AddEnchantment(enchantment_);
                    c.AddEffectAnimation(new Animatable(500, 50, 10, enchantment_.InitialAnimationId, "Spritesheets/effects", true, false));

                    GameState.QueueGameMessage(enchantment_.Name);
                }

                // regenerate
                int HealAmount = (int)(c.Attributes.Stats.HPMax * healPercentage_);
                c.Heal(HealAmount, true);
                used_ = true;
            }
        }

        private void GenerateRandomObelisk()
        {
            int rand = BpRandom.GetRandomInteger(0, 3);
            string name = "";
            // Drawn before the switch so every case has a heal fraction; the Vitality case
            // replaces it with its own value.
            healPercentage_ = (float)BpRandom.GetRandomDouble(0.35, 0.75);

            switch (rand)
            {
                case 0:
                    spriteId_ = 41;
                    enchantment_ = new Enchantment(100);
                    enchantment_.Duration = 1000;
                    enchantment_.Stats.DmgMin = 175;
                    enchantment_.Stats.DmgMax = 175;
                    enchantment_.SlotAnimation = new Animatable(0, 0, 1, 1, "Spritesheets/enchantments", false);
                    enchantment_.InitialAnimationId = 11;
                    enchantment_.ValuesInPercent = true;
                    name = "Charge";
                    break;
                case 1:
                    spriteId_ = 45;
                    enchantment_ = new Enchantment(100);
                    enchantment_.Duration = 1000;
                    enchantment_.Stats.HPMax = 150;
                    enchantment_.SlotAnimation = new Animatable(0, 0, 1, 2, "Spritesheets/enchantments", false);
                    enchantment_.InitialAnimationId = 21;
                    enchantment_.ValuesInPercent = true;
                    name = "Vitality";
                    healPercentage_ = 100f;
                    break;
                case 2:
                    spriteId_ = 57;
                    enchantment_ = new Enchantment(100);
                    enchantment_.Duration = 1000;
                    enchantment_.Stats.AR = 250;
                    enchantment_.SlotAnimation = new Animatable(0, 0, 1, 3, "Spritesheets/enchantments", false);
                    enchantment_.InitialAnimationId = 31;
                    enchantment_.ValuesInPercent = true;
                    name = "Accuracy";
                    break;
                case 3:
                    spriteId_ = 61;
                    enchantment_ = new Enchantment(0);
                    enchantment_.Duration = 500;
                    enchantment_.Speed = 28;
                    enchantment_.SlotAnimation = new Animatable(0, 0, 1, 4, "Spritesheets/enchantments", false);
                    enchantment_.InitialAnimationId = 41;
                    enchantment_.ValuesInPercent = false;
                    name = "Lightning Speed";
                    break;
            }

            // The display name is set once here from whichever case ran, so every case must assign
            // enchantment_ and name.
            enchantment_.Name = name;
        }
    }
}
