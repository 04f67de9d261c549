using System;
using System.Collections.Generic;
using Battlepaths.Creatures;
using Battlepaths.Items;
using Battlepaths.Sound;
using Battlepaths.Util;

namespace Battlepaths.Specials
{
    /// <summary>
    /// A special power used through a skill or a potion, read from specials.xml. Type selects what
    /// it does; the other values are its parameters. One instance is shared by every user, so a use
    /// keeps its state in the calls only.
    /// </summary>
    public class Special
    {
        #region Properties
        public AreaOfEffect AreaOfEffect { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public Creature Source { get; set; }
        public SpecialType Type { get; set; }
        public ValidTarget ValidTarget { get; set; }

        /// <summary>
        /// Index into Spritesheets/effects of the 10-frame animation played on every creature the
        /// special reaches; 0 plays none.
        /// </summary>
        public int AnimationId { get; set; }
        /// <summary>
        /// Damage: physical and magical damage ranges, plus a share in percent of the source's own
        /// weapon damage.
        /// </summary>
        public int DamageMin { get; set; }
        public int DamageMax { get; set; }
        public int MagicDamageMin { get; set; }
        public int MagicDamageMax { get; set; }
        public int WeaponPercent { get; set; }
        /// <summary>
        /// Enchant: the enchantment each creature reached receives a copy of.
        /// </summary>
        public Enchantment Enchantment { get; set; }
        /// <summary>
        /// Heal: the share of HPMax restored, 0.3 for 30%.
        /// </summary>
        public float HealPercentage { get; set; }
        /// <summary>
        /// True: the special reaches the creatures of other teams than the source's; false: those
        /// of the source's team, the source included.
        /// </summary>
        public bool IsHostile { get; set; }
        /// <summary>
        /// Summon: monster id in MonsterLoader.MonsterPool and its strength in stars (0 to 2), as
        /// the map flags give them.
        /// </summary>
        public int MonsterId { get; set; }
        public int MonsterStrength { get; set; }
        /// <summary>
        /// Index into Spritesheets/projectiles of a missile that flies from the source to the target
        /// tile before the special takes effect; 0 means it takes effect at once.
        /// </summary>
        public int ProjectileIndex { get; set; }
        /// <summary>
        /// SfxMaster key played when the special takes effect.
        /// </summary>
        public string Sound { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Carries the special out from source on target, which is the source's own tile for Self
        /// and Neighborhood, and then calls finished, which may be null. Blocking animations hold
        /// the turns until they have played.
        /// </summary>
        public void Start(Creature source, Tile target, Action<Special> finished)
        {
            // Like an attack, a special wakes the monsters around the source.
            source.NotifyNeighborhood();

            IntTupel direction = new IntTupel(target.Position.X - source.Position.X, target.Position.Y - source.Position.Y);
            if (ProjectileIndex > 0 && direction.GetDistance() > 0 && source.Tile.IsTileOnScreen())
            {
                // Same flight as a ranged attack (Creature.SpawnProjectile): 25 per tile of
                // distance, the sprite moving 80 px per tile.
                int travelTime = (int)(direction.GetDistance() * 25.0);
                source.AddEffectAnimation(new Animatable(travelTime, 0, 1, ProjectileIndex, "Spritesheets/projectiles", true, false,
                    (Animatable a) => TakeEffect(source, target, finished), false, direction * Constants.TileSize, 1, true));
            }
            else
            {
                TakeEffect(source, target, finished);
            }
        }

        private void TakeEffect(Creature source, Tile target, Action<Special> finished)
        {
            SfxMaster.PlaySound(Sound);

            switch (Type)
            {
                case SpecialType.Damage:
                case SpecialType.Enchant:
                case SpecialType.Heal:
                    foreach (Creature c in GetReachedCreatures(source, target))
                    {
                        Affect(source, c);
                        PlayAnimation(c);
                    }
                    break;
                case SpecialType.Summon:
                    Summon(source, target);
                    break;
                case SpecialType.Wormhole:
                    OpenWormhole(source);
                    PlayAnimation(source);
                    break;
            }

            if (finished != null)
                finished(this);
        }

        private void Affect(Creature source, Creature c)
        {
            switch (Type)
            {
                case SpecialType.Damage:
                    // The hit goes through the defender's own rules (armour, resistances, dying,
                    // kill credit), but it cannot miss.
                    AttackHit hit = new AttackHit();
                    hit.DamagePhysical = BpRandom.GetRandomInteger(DamageMin, DamageMax)
                        + WeaponPercent * BpRandom.GetRandomInteger(source.Attributes.Stats.DmgMin, source.Attributes.Stats.DmgMax) / 100;
                    hit.DamageMagical = BpRandom.GetRandomInteger(MagicDamageMin, MagicDamageMax);
                    hit.EffectSprite = 1;
                    hit.IsUnavoidable = true;
                    c.ReceiveAttack(source, source.Playfield.CreatureManager.CurrentTU);
                    c.TakeHit(hit, source);
                    break;
                case SpecialType.Enchant:
                    Enchantment e = new Enchantment(Enchantment);
                    e.Source = source;
                    c.ReceiveEnchantment(e, null);
                    break;
                case SpecialType.Heal:
                    c.Heal(HealPercentage, true);
                    break;
            }
        }

        /// <summary>
        /// The living creatures the area reaches around target: Self is the source alone, Center
        /// the target tile, Neighborhood and TargetNeighborhood the eight tiles around it,
        /// CenterAndNeighborhood all nine. Only those on the side IsHostile names count.
        /// </summary>
        private List<Creature> GetReachedCreatures(Creature source, Tile target)
        {
            List<Creature> reached = new List<Creature>();
            if (AreaOfEffect == AreaOfEffect.Self)
            {
                reached.Add(source);
                return reached;
            }

            IntTupel center = target.Position;
            List<CreatureBase> around = source.Playfield.CreatureManager.GetCreatures(
                new IntTupel(center.X - 1, center.Y - 1), new IntTupel(center.X + 1, center.Y + 1));
            foreach (CreatureBase cb in around)
            {
                Creature c = cb as Creature;
                if (c == null || c.IsDying || c.IsDead)
                    continue;

                bool onCenter = c.Position.X == center.X && c.Position.Y == center.Y;
                if (onCenter && (AreaOfEffect == AreaOfEffect.Neighborhood || AreaOfEffect == AreaOfEffect.TargetNeighborhood))
                    continue;
                if (!onCenter && AreaOfEffect == AreaOfEffect.Center)
                    continue;

                if ((c.Team != source.Team) == IsHostile)
                    reached.Add(c);
            }
            return reached;
        }

        /// <summary>
        /// Wormhole travel as the terminal in the village expects it: the map and position to
        /// return to are stored, and the level change goes to the realm's wormhole terminal.
        /// </summary>
        private void OpenWormhole(Creature source)
        {
            PlayerState.WormholeMapId = source.Playfield.MapInfo.MapId;
            PlayerState.WormholePosition = new IntTupel(source.Position.X, source.Position.Y);
            GameState.LevelChangeInfo = new LevelChangeInfo(source.Playfield.Realm.Name, source.Playfield.MapInfo.MapId, 0, null, true);
        }

        private void PlayAnimation(Creature c)
        {
            if (AnimationId > 0 && c.Tile.IsTileOnScreen())
                c.AddEffectAnimation(new Animatable(500, 50, 10, AnimationId, "Spritesheets/effects", true, false));
        }

        /// <summary>
        /// The summoned monster fights for the source: same team, and its kills count for the
        /// source through Master. Nothing appears if the monster id is unknown.
        /// </summary>
        private void Summon(Creature source, Tile target)
        {
            Monster m = source.Playfield.CreatureManager.CreateMonster(MonsterId, MonsterStrength * 10);
            if (m == null)
                return;

            m.Team = source.Team;
            m.Master = source;
            m.Position = new IntTupel(target.Position.X, target.Position.Y);
            PlayAnimation(m);

            // Enemies in sight notice the newcomer, and it takes up the fight with them at once.
            m.NotifyNeighborhood();
            m.ScanNeighborhood();
        }
        #endregion
    }
}
