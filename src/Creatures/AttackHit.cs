/*
 * Plain data record for one landed attack: separate magical, physical and piercing damage amounts,
 * the effect sprite, an optional enchantment with its chance and target, and critical and
 * unavoidable flags.
 */
using Battlepaths.Items;

namespace Battlepaths.Creatures
{
  public class AttackHit
  {
    public int DamageMagical { get; set; }
    public int DamagePhysical { get; set; }
    public int DamagePiercing { get; set; }
    public int EffectSprite { get; set; }
    public Enchantment Enchantment { get; set; }
    public int EnchantmentChance { get; set; }
    public EffectTarget EnchantmentTarget { get; set; }
    public bool IsCritical { get; set; }
    public bool IsUnavoidable { get; set; }

  }
}
