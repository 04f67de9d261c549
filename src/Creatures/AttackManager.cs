using System;
using System.Linq;
using Battlepaths.Items;
using BpEngine;
using Battlepaths.Util;
using Microsoft.Xna.Framework;

namespace Battlepaths.Creatures
{
	public class AttackManager
	{
		private Creature attacker { get; set; }
		private Creature defender { get; set; }

		/// <summary>
		/// Returns the share of AR x AC pairings where the attack roll beats the defense. Example:
		/// AR 10, AC 5 gives b = 25, c = 10, a = 50, so 0.7. A zero AR gives 0; a zero AC otherwise
		/// gives 1.
		/// </summary>
		public static float CalculateHitChance(long AR, long AC)
		{
			long a = AR * AC;
			// Without attack rating nothing hits; without armor class everything else does.
			if (a == 0)
				return AR > 0 ? 1f : 0f;

			long b = 0;
			if (AR > AC)
				b = 1 * (AR - AC) * AC;

			long min = Math.Min(AR, AC);
			// c is min*(min-1)/2, the pairings won when both rolls fall within the smaller range.
			// The 0.5 product is always a whole number.
			long c = (long)(0.5 * (Math.Pow(min - 1, 2) + (min - 1)));

			return (float)(b + c) / (float)a;
		}

		public AttackManager(Creature attacker, Creature defender) 
		{
			this.attacker = attacker;
			this.defender = defender;

		}

		public int Execute()
		{
			
			AttackHit attackHit = attacker.GetAttackHit();
			int loss = 0;

			bool isHit = false;
			if (attackHit.IsUnavoidable)
			{
				isHit = true;
			}
			else
			{
				int attLevel = attacker.Attributes.Level;
				int defLevel = defender.Attributes.Level;
				// Math.Min caps the difference at zero, so only a lower-level attacker changes AR.
				// The 1.5 clamp below can never apply.
				int deltaLevel = Math.Min(0, attLevel - defLevel);
				// Each level below the defender costs 5% of AR, bottoming at 50% from ten levels
				// down.
				float deltaLevelLeverge = 1.0f + 0.05f * deltaLevel;
				if (deltaLevelLeverge < 0.5f)
					deltaLevelLeverge = 0.5f;
				if (deltaLevelLeverge > 1.5f)
					deltaLevelLeverge = 1.5f;

				int ebAR = (int)(attacker.Attributes.Stats.AR * deltaLevelLeverge);
				int ebAC = defender.Attributes.Stats.AC;
				// A sleeping defender keeps only half its AC, rounded down.
				if (defender.Sleeping)
					ebAC /= 2;

				double pro = AttackManager.CalculateHitChance(ebAR, ebAC) * 100.0f;
				attacker.LastHitChance = (int)pro;
				defender.LastDodgeChance = 100 - (int)pro;
				
				// The roll is compared as a percent against pro, the hit chance scaled to 0-100.
				double hit = BpRandom.GetRandomInteger(0, 100);
				isHit = hit < pro;
			}

			if (isHit)
			{
				Enchantment attackerEnchantmentToReceice = null;

				if (attackHit.Enchantment != null && attackHit.EnchantmentTarget == EffectTarget.Attacker)
				{
					attackerEnchantmentToReceice = attackHit.Enchantment;
					// The enchantment is taken off the hit before TakeHit, so the defender never
					// applies it as well.
					attackHit.Enchantment = null; // can be used only once!
				}

				// Set before TakeHit, whose HitDelivered hands it to the attacker once the hit is
				// delivered; off screen that happens within TakeHit.
				if (attackerEnchantmentToReceice != null)
					attacker.PendingEnchantment = attackerEnchantmentToReceice;

				loss = defender.TakeHit(attackHit, attacker);
			}
			else
            {
                // Missed
                if (GameState.ShowMisses)
                    defender.AddEffectAnimation(new Animatable(500, 0, 1, 1, "%xMiss", false, false, null, false,
                                                               new IntTupel(0, 7), 1, false));

			}
			
			return loss;
		}
		
	}

}
