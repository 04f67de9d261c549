/*
 * Checks skill prerequisites, monster combat, attack effects, the active-monster list, fleeing, an
 * area bomb, a skill enchantment and the wormhole potion against the shipped data. Most tests get
 * a fresh player from NewPlayer and place creatures on an open 12x8 playfield built in code, so no
 * map file is read. Animations started by a special are driven to their end by
 * FinishEffectAnimation before any effect is checked. The wormhole test instead loads realm data
 * and starts a real instance, with a level-change handler subscribed for the test and removed in
 * its finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

using Battlepaths;
using Battlepaths.Creatures;
using Battlepaths.Items;
using Battlepaths.Objects;
using Battlepaths.Specials;

namespace Game.Tests
{
    /// <summary>
    /// Skills, specials and monsters as skills.xml, specials.xml and monsters.xml define them.
    /// </summary>
    public class SpecialsTests
    {
        private static Player NewPlayer()
        {
            // Engine data and the item generator are readied before the player is built, and later
            // tests look items up by name through ItemGenerator.
            TestEngine.Ready();
            ItemGenerator.Initialize();
            return new Player("Rick", "balanced", false);
        }

        /// <summary>
        /// An open 12x8 playfield built in code.
        /// </summary>
        private static Playfield SmallPlayfield()
        {
            // The Map size is given as width 12, height 8, and Tiles is indexed row first, so a
            // tile is read as Tiles[y][x].
            Playfield playfield = new Playfield();
            playfield.Map = new Map(new IntTupel(12, 8));
            playfield.Map.Tiles = new List<List<Tile>>();
            // Eight rows of twelve tiles, each tile holding its own coordinates and a reference to
            // this playfield.
            for (int y = 0; y < 8; y++)
            {
                List<Tile> row = new List<Tile>();
                for (int x = 0; x < 12; x++)
                    row.Add(new Tile(x, y, playfield));
                playfield.Map.Tiles.Add(row);
            }
            return playfield;
        }

        private static Monster PlaceMonster(Playfield playfield, int id, int x, int y)
        {
            // The monster is created from its data id through the playfield's creature manager and
            // only then moved to (x, y).
            Monster m = playfield.CreatureManager.CreateMonster(id, 0);
            m.Position = new IntTupel(x, y);
            return m;
        }

        /// <summary>
        /// Moves the creature's new effect animations into its list and runs them to their end (those that ended at once already did).
        /// </summary>
        private static void FinishEffectAnimation(Creature c)
        {
            c.Update();
            // The loop runs over a copy, so the list may change while animations end.
            foreach (Battlepaths.Util.Animatable a in c.EffectAnimations.ToList())
                a.Update(int.MaxValue / 2);
        }

        private static bool IsHurt(Creature c)
        {
            // A creature at full HP counts as unhurt, so any damage at all makes this true.
            return c.Attributes.Stats.HP < c.Attributes.Stats.HPMax;
        }

        [Fact]
        public void LearnableSkillsNeedTheLevelAndThePrerequisiteAndAreNotLearnedYet()
        {
            TestEngine.Ready();

            // At level 2 with nothing learned, the learnable ids are 1, 2, 4 and 5, returned in
            // ascending order.
            Assert.Equal(new[] { 1, 2, 4, 5 }, SkillManager.GetLearnableSkillList(2, new List<int>()).Select(s => s.Id));
            // Lightning Strike (3) needs Firebomb (2) first.
            Assert.Equal(new[] { 2, 5, 6, 7, 10 }, SkillManager.GetLearnableSkillList(10, new List<int> { 1, 4 }).Select(s => s.Id));
            // Once 2 is learned, 3 becomes learnable at level 10.
            Assert.Contains(3, SkillManager.GetLearnableSkillList(10, new List<int> { 2 }).Select(s => s.Id));
        }

        [Fact]
        public void MonsterFromTheDataHitsThePlayerAndDiesForExperience()
        {
            Player player = NewPlayer();
            Playfield playfield = SmallPlayfield();
            player.Position = new IntTupel(4, 3);
            playfield.CreatureManager.AddCreature(player);
            Monster goblin = PlaceMonster(playfield, 2, 5, 3);

            int loss = 0;
            // An attack can deal no damage, so it is repeated up to 200 times until Execute
            // reports a positive HP loss.
            for (int i = 0; i < 200 && loss == 0; i++)
                loss = new AttackManager(goblin, player).Execute();
            Assert.True(loss > 0);
            Assert.True(IsHurt(player));

            // Attacks are repeated until the goblin is dying, again capped at 200.
            for (int i = 0; i < 200 && !goblin.IsDying; i++)
                new AttackManager(player, goblin).Execute();
            Assert.True(goblin.IsDying);
            // The experience comes from KilledCreature, not from the killing blow itself.
            player.KilledCreature(goblin);
            Assert.True(player.EXP > 0);
        }

        [Fact]
        public void AttackEffectsGoToTheirTargetsAtTheHitThatCarriesThem()
        {
            Player player = NewPlayer();
            Playfield playfield = SmallPlayfield();
            // The view shows columns 0 to 6 around the centre (0, 0): both stand off screen, where
            // a hit is delivered at once.
            player.Position = new IntTupel(9, 3);
            playfield.CreatureManager.AddCreature(player);
            Monster ork = PlaceMonster(playfield, 4, 10, 3);
            // The high HP keeps the ork alive through both attacks, so it can still receive Slow.
            ork.Attributes.Stats.HP = 1000;

            // Haste is meant for the attacker, Slow for the defender; each recipe always fires.
            player.AddAttackEffect(new EnchantmentRecipe { Type = EnchantmentRecipeType.Haste, Chance = 101, Duration = 100 }, null);
            // AR is set to 0 before each attack.
            player.Attributes.Stats.AR = 0;
            new AttackManager(player, ork).Execute();
            Assert.True(player.HasEnchantment("Haste"));
            Assert.False(ork.HasEnchantment("Haste"));

            // The list is cleared so that the second attack carries only Slow.
            player.AttackEffects.Clear();
            player.AddAttackEffect(new EnchantmentRecipe { Type = EnchantmentRecipeType.Slow, Chance = 101, Duration = 100 }, null);
            player.Attributes.Stats.AR = 0;
            new AttackManager(player, ork).Execute();
            Assert.True(ork.HasEnchantment("Slow"));
            Assert.False(player.HasEnchantment("Slow"));
        }

        [Fact]
        public void MonsterActivatedTwiceIsListedOnceAndStopsWhenInactive()
        {
            NewPlayer();
            Playfield playfield = SmallPlayfield();
            Monster goblin = PlaceMonster(playfield, 2, 5, 3);

            playfield.CreatureManager.SetActive(goblin);
            // The second SetActive call must not add a second entry.
            playfield.CreatureManager.SetActive(goblin);
            Assert.Single(playfield.CreatureManager.ActiveMonsters);
            playfield.CreatureManager.SetInactive(goblin);
            Assert.Empty(playfield.CreatureManager.ActiveMonsters);
        }

        [Fact]
        public void HeroAtTheLeftEdgeFleesSidewaysNotTowardsItsTarget()
        {
            Player player = NewPlayer();
            Playfield playfield = SmallPlayfield();
            player.Position = new IntTupel(2, 3);
            playfield.CreatureManager.AddCreature(player);
            // The warlord stands in column 0, the left edge, two tiles left of the player on the
            // same row.
            Monster warlord = PlaceMonster(playfield, 8, 0, 3);
            // This runs only after both creatures are on the playfield.
            player.NotifyNeighborhood();

            // Low on health with no charge left, and its one bomb already thrown: it runs away.
            warlord.GetType().GetField("bombThrown_", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(warlord, true);
            warlord.Attributes.Stats.HP = 600;
            warlord.GetType().GetProperty("SpecialCharge").SetValue(warlord, 0f);
            warlord.TakeTurn(0);

            // Fleeing left would leave the map and moving right would approach the player, so it
            // stays in column 0 and changes row instead.
            Assert.Equal(0, warlord.Position.X);
            Assert.NotEqual(3, warlord.Position.Y);
        }

        [Fact]
        public void TinyFirebombHurtsTheEnemiesOnAndAroundItsTileOnly()
        {
            Player player = NewPlayer();
            Playfield playfield = SmallPlayfield();
            player.Position = new IntTupel(4, 3);
            playfield.CreatureManager.AddCreature(player);
            // The goblin's tile (5, 3) is the target, the bat at (6, 4) is diagonal to it, and the
            // ork at (8, 3) is three columns away; the player at (4, 3) is also next to it but
            // must stay unhurt.
            Monster goblin = PlaceMonster(playfield, 2, 5, 3);
            Monster bat = PlaceMonster(playfield, 3, 6, 4);
            Monster ork = PlaceMonster(playfield, 4, 8, 3);

            SingleUseItem bomb = (SingleUseItem)ItemGenerator.GetItemByName("Tiny Firebomb");
            // The special is set as pending first, then unleashed at the goblin's tile.
            player.PendingSpecial = bomb.Special;
            player.UnleashSpecial(player, goblin.Tile);
            // The bomb flies to the tile first and goes off when it lands.
            FinishEffectAnimation(player);

            Assert.True(IsHurt(goblin));
            Assert.True(IsHurt(bat));
            Assert.False(IsHurt(ork));
            Assert.False(IsHurt(player));
        }

        [Fact]
        public void HasteSkillEnchantsThePlayerAndCostsCharge()
        {
            Player player = NewPlayer();
            Playfield playfield = SmallPlayfield();
            player.Position = new IntTupel(4, 3);
            playfield.CreatureManager.AddCreature(player);
            // The speed is recorded before the skill so that the +3 bonus can be measured.
            int speed = player.Attributes.Speed;

            // Skill id 4 is the Haste skill whose enchantment is checked below.
            player.UseSpecialSkill(4);
            FinishEffectAnimation(player);

            Assert.True(player.HasEnchantment("Haste Level 1"));
            Assert.Equal(speed + 3, player.Attributes.Speed);
            // 20 is the charge left once the skill's cost is paid.
            Assert.Equal(20f, player.SpecialCharge);
        }

        [Fact]
        public void WormholePotionTakesThePlayerToTheTerminalAndRemembersTheWayBack()
        {
            Player player = NewPlayer();
            // A fixed game time and no pending level change give the instance start a known state.
            GameState.GameTime = new GameTime(TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(1));
            GameState.LevelChangeInfo = null;
            PlayfieldArchive.LoadRealmData();
            PlayerState.Player = player;
            PlayfieldManager.LevelChangedEventHandler handler = (sender, e) => { };
            PlayfieldManager.LevelChangedEvent += handler;
            try
            {
                // Map 2 of The Vale is the dungeon, which the potion must leave.
                PlayfieldManager.StartInstance("The Vale", 2, player);
                IntTupel start = new IntTupel(player.Position.X, player.Position.Y);

                player.UseItem((SingleUseItem)ItemGenerator.GetItemByName("Wormhole Potion"));
                // UseItem only records the level change in GameState.LevelChangeInfo, and
                // LevelChanger.Update carries it out.
                new LevelChanger(GameState.LevelChangeInfo).Update();

                // The way back is remembered as the dungeon's map id and the position the player
                // stood on before drinking.
                Assert.Equal(2, PlayerState.WormholeMapId);
                Assert.Equal(start.X, PlayerState.WormholePosition.X);
                Assert.Equal(start.Y, PlayerState.WormholePosition.Y);
                ObjectBase terminal = player.Playfield.ObjectManager.FindObjects(ObjectType.WormholeTerminal).Single();
                Assert.True(player.Playfield.MapInfo.IsHomeVillage);
                Assert.Equal(terminal.Position.X, player.Position.X);
                Assert.Equal(terminal.Position.Y, player.Position.Y);
            }
            finally
            {
                PlayfieldManager.LevelChangedEvent -= handler;
            }
        }
    }
}
