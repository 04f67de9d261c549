/*
 * Loads the shipped realm, map and quest data and checks what they build: the NPCs, objects and
 * monsters on each map, map windows clipped to the map's bounds, level changes, levers and doors,
 * teleporters, bidirectional animation frames and quest bookkeeping. Tests either prepare the data
 * and take playfields from the archive, or start a game on a map id and act through the active
 * playfield. Doors and teleporters only act when their animation ends, so FinishAnimation drives
 * it to completion inside the test. Quest loading is tested by feeding XML strings straight to the
 * readers, one of them private and reached through reflection.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xunit;

using Battlepaths;
using Battlepaths.Creatures;
using Battlepaths.Npcs;
using Battlepaths.Objects;
using Battlepaths.Questing;

namespace Game.Tests
{
    /// <summary>
    /// The world as the shipped realm, map and quest data build it: maps, level changes, doors,
    /// teleporters and quests. Positions are those of Content/Maps/village.tmx and dungeon.tmx.
    /// </summary>
    public class WorldTests
    {
        /// <summary>
        /// Runs an animation to its end, so that its callback fires.
        /// </summary>
        private static void FinishAnimation(Battlepaths.Util.Animatable a)
        {
            // An update at time 0 comes first and then one far past any end, so the animation
            // finishes, and its callback runs, within this call.
            a.Update(0);
            a.Update(int.MaxValue / 2);
        }

        private static void AssertAt(int x, int y, IntTupel position)
        {
            Assert.Equal(x, position.X);
            Assert.Equal(y, position.Y);
        }

        [Fact]
        public void MapsLoadWithTheirObjectsNpcsAndMonsters()
        {
            TestEngine.PrepareData();
            Playfield village = PlayfieldArchive.GetPlayfield("The Vale", 1);
            Playfield dungeon = PlayfieldArchive.GetPlayfield("The Vale", 2);
            // Both playfields are initialized before their maps, objects and creatures are
            // queried.
            village.InitializeMap();
            dungeon.InitializeMap();

            Assert.Equal(1, village.Realm.Id);
            Assert.True(village.MapInfo.IsHomeVillage);
            // The NPC type names are sorted, so the order in which the map lists them does not
            // matter.
            Assert.Equal(new[] { "Alchemist", "Cat", "Maid", "QuestGiver", "Smith" },
                village.CreatureManager.CreaturesOnMap.OfType<NpcBase>().Select(n => n.GetType().Name).OrderBy(n => n));
            // The stash stands on (2, 8), the same tile the tutorial test interacts with.
            Assert.IsType<Stash>(village.ObjectManager.GetObjectOnPosition(new IntTupel(2, 8)));
            Assert.Single(village.ObjectManager.FindObjects(ObjectType.WormholeTerminal));

            Assert.IsType<Door>(dungeon.ObjectManager.GetObjectOnPosition(new IntTupel(9, 5)));
            // The closed door makes its own tile impassable.
            Assert.False(dungeon.Map.GetTile(new IntTupel(9, 5)).IsPassable);
            Assert.True(dungeon.Map.GetTile(new IntTupel(4, 4)).IsPassable);
            // GetEntryPosition(1) gives the entry used when arriving from map 1.
            AssertAt(2, 1, dungeon.Map.GetEntryPosition(1));

            Monster goblin = (Monster)dungeon.CreatureManager.GetCreatureOnPosition(new IntTupel(17, 7));
            Assert.Equal(1, goblin.GroupId);
            Monster ork = (Monster)dungeon.CreatureManager.GetCreatureOnPosition(new IntTupel(15, 5));
            // The ork's name carries the "Strong " prefix.
            Assert.StartsWith("Strong ", ork.CreatureName);
            // The dungeon holds five monsters in all.
            Assert.Equal(5, dungeon.CreatureManager.CreaturesOnMap.OfType<Monster>().Count());
        }

        [Fact]
        public void MapLoadsWhenItsLayersListAnotherAttributeBeforeTheName()
        {
            TestEngine.PrepareData();
            // A unique temporary copy of dungeon.tmx gets an id attribute placed before the name
            // on every layer.
            string file = Path.Combine(Path.GetTempPath(), "layer-order-" + System.Guid.NewGuid() + ".tmx");
            File.WriteAllText(file, File.ReadAllText("Content/Maps/dungeon.tmx").Replace("<layer name=", "<layer id=\"1\" name="));
            try
            {
                // LoadPlayfield takes a path relative to Content/Maps, so the temporary file's
                // path is made relative to that folder.
                Playfield playfield = PlayfieldLoader.LoadPlayfield(Path.GetRelativePath(Path.GetFullPath("Content/Maps"), file));

                // The wall at (9, 4) must still read as impassable, which shows the layers were
                // found despite the reordered attributes.
                Assert.False(playfield.Map.GetTile(new IntTupel(9, 4)).IsPassable);
                Assert.True(playfield.Map.GetTile(new IntTupel(4, 4)).IsPassable);
            }
            finally
            {
                // The copy is deleted even when an assertion fails.
                File.Delete(file);
            }
        }

        [Fact]
        public void MapPartWiderOrTallerThanTheMapStaysInsideIt()
        {
            TestEngine.PrepareData();
            Playfield dungeon = PlayfieldArchive.GetPlayfield("The Vale", 2);
            dungeon.InitializeMap();

            // The dungeon is 25 wide and 20 high; both windows are centred in the lower right part.
            Map part = dungeon.Map.GetMapPart(new IntTupel(12, 15), 3, 10);
            Assert.Equal(20, part.Tiles.Count);
            AssertAt(9, 0, part.Tiles[0][0].Position);

            // Here the half-width of 13 needs 27 columns against 25, so all 25 come back from
            // column 0, and rows 10 - 2 through 10 + 2 give 5 rows: 125 tiles, starting at (0, 8).
            var tiles = dungeon.Map.GetMapPartAsTileList(new IntTupel(20, 10), 13, 2);
            Assert.Equal(25 * 5, tiles.Count);
            AssertAt(0, 8, tiles[0].Position);
        }

        [Fact]
        public void StairsCarryThePlayerToTheEntryPointForTheMapHeCameFrom()
        {
            Player player = TestEngine.StartGame(1);
            PlayfieldManager.LevelChangedEventHandler handler = (sender, e) => { };
            PlayfieldManager.LevelChangedEvent += handler;
            try
            {
                // The first level-change object on the village map leads to the dungeon.
                ObjectBase stairs = PlayfieldManager.ActivePlayfield.ObjectManager.FindObjects(ObjectType.LevelChange)[0];
                stairs.Interact(player);
                // Interact only records the change, and LevelChanger.Update performs it.
                new LevelChanger(GameState.LevelChangeInfo).Update();
            }
            finally
            {
                PlayfieldManager.LevelChangedEvent -= handler;
            }

            Playfield dungeon = PlayfieldManager.ActivePlayfield;
            Assert.Equal(2, dungeon.MapInfo.MapId);
            Assert.Same(dungeon, player.Playfield);
            // The expected position is the dungeon's entry point flagged 1, the id of the village
            // the player came from.
            ObjectBase entry = dungeon.ObjectManager.FindObjects(ObjectType.EntryPoint).Single(o => o.Flag == 1);
            AssertAt(entry.Position.X, entry.Position.Y, player.Position);
        }

        [Fact]
        public void LeverOpensTheDoorOfItsFlag()
        {
            Player player = TestEngine.StartGame(2);
            Playfield dungeon = PlayfieldManager.ActivePlayfield;
            Door door = (Door)dungeon.ObjectManager.GetObjectOnPosition(new IntTupel(9, 5));
            ObjectBase lever = dungeon.ObjectManager.GetObjectOnPosition(new IntTupel(3, 6));

            // The lever at (3, 6) shares its flag with the door at (9, 5), and the door opens only
            // once its animation ends.
            lever.Interact(player);
            FinishAnimation(door.Animation);

            Assert.False(door.IsBlocking);
            // Once the door is open, its tile must be passable as well.
            Assert.True(dungeon.Map.GetTile(door.Position).IsPassable);
        }

        [Fact]
        public void TeleporterCarriesToTheDestinationOfItsFlag()
        {
            Player player = TestEngine.StartGame(2);
            Teleporter teleporter = (Teleporter)PlayfieldManager.ActivePlayfield.ObjectManager.GetObjectOnPosition(new IntTupel(22, 5));

            // The player arrives at (20, 14) only when the teleporter's animation ends.
            teleporter.Interact(player);
            FinishAnimation(teleporter.Animation);

            AssertAt(20, 14, player.Position);
        }

        [Theory]
        [InlineData(3, new[] { 0, 1, 2, 1, 0, 1, 2, 1 })]
        [InlineData(4, new[] { 0, 1, 2, 3, 2, 1, 0, 1 })]
        [InlineData(5, new[] { 0, 1, 2, 3, 4, 3, 2, 1, 0, 1 })]
        public void BidirectionalAnimationRunsItsFramesThereAndBack(int frames, int[] expected)
        {
            Battlepaths.Util.Animatable a = new Battlepaths.Util.Animatable(0, 100, frames, 10, "Spritesheets/objects",
                false, false, null, true, null, 1, false);
            a.Start(0);

            // Subtracting 10 turns each sprite into a frame index, sampled every 100 ms; with 3
            // frames this gives 0, 1, 2 and back through 1 to 0, a cycle of 4 samples.
            Assert.Equal(expected, expected.Select((_, i) => { a.Update(i * 100); return a.GetSprite() - 10; }));
        }

        [Fact]
        public void QuestCompletesWhenItsGroupIsKilled()
        {
            Player player = TestEngine.StartGame(2);
            // Quest 1 of series 1 asks for monster group 1 to be killed.
            player.QuestManager.TakeQuest(1, 1);
            // The goblin at (17, 7) is in group 1, so killing it finishes the group.
            Monster goblin = (Monster)PlayfieldManager.ActivePlayfield.CreatureManager.GetCreatureOnPosition(new IntTupel(17, 7));

            player.KilledCreature(goblin);

            Assert.True(player.QuestManager.IsQuestCompleted(1, 1));
        }

        [Fact]
        public void FinishedQuestIsNotOfferedAgain()
        {
            TestEngine.PrepareData();
            QuestManager quests = new Player("Rick", "balanced", false).QuestManager;
            // A fresh player may take quest 1 of series 1.
            Assert.True(quests.CanTakeQuest(1, 1));

            // The saved state lists that quest as completed.
            quests.ImportFromXML(XmlReader.Create(new StringReader(
                "<quests><active/><completed><quest seriesId=\"1\" id=\"1\"/></completed><preponed/></quests>")));

            Assert.True(quests.IsQuestCompleted(1, 1));
            Assert.False(quests.CanTakeQuest(1, 1));
        }

        [Fact]
        public void SavedQuestThatIsNoLongerInThePoolIsSkipped()
        {
            TestEngine.PrepareData();
            QuestManager quests = new Player("Rick", "balanced", false).QuestManager;

            // Series 9 is not in the quest pool, so only the second entry survives the import.
            quests.ImportFromXML(XmlReader.Create(new StringReader(
                "<quests><active><quest seriesId=\"9\" id=\"1\"/><quest seriesId=\"1\" id=\"1\"/></active><completed/><preponed/></quests>")));

            Assert.Single(quests.ActiveQuests);
            Assert.True(quests.IsQuestActive(1, 1));
        }

        [Fact]
        public void QuestWithoutScreenTextKeepsTheNextQuestOfItsSeries()
        {
            TestEngine.Ready();
            string series = "<QuestSeries id=\"5\">"
                + "<Quest id=\"1\" followup=\"2\" required=\"0\" targetid=\"1\" name=\"First\" reward=\"1\" type=\"Visit\">"
                + "<intro/><pending/><completed/><goal>a</goal><finished>b</finished></Quest>"
                + "<Quest id=\"2\" followup=\"0\" required=\"1\" targetid=\"1\" name=\"Second\" reward=\"1\" type=\"Visit\">"
                + "<intro/><pending/><completed/><goal>c</goal><finished>d</finished><screenText>e</screenText></Quest>"
                + "</QuestSeries>";
            // The loader reads only the shipped data file, so its series reader is called directly.
            MethodInfo read = typeof(Quest).Assembly.GetType("Battlepaths.Questing.QuestLoader")
                .GetMethod("ReadQuestSeries", BindingFlags.NonPublic | BindingFlags.Static);

            // The private reader gets the XML reader and the series id 5.
            var quests = (System.Collections.Generic.List<Quest>)read.Invoke(null, new object[] { XmlReader.Create(new StringReader(series)), 5 });

            Assert.Equal(new[] { "First", "Second" }, quests.Select(q => q.Name));
            // Both quests are kept in order, and the first has a null ScreenText because it has no
            // screenText element.
            Assert.Null(quests[0].ScreenText);
            Assert.Equal("e", quests[1].ScreenText);
        }
    }
}
