using System.Collections.Generic;

namespace Battlepaths
{
    /// <summary>
    /// A realm of the world as set in mapdata.xml: its name and entry requirements, the picture
    /// of its realm map, and the playfields (maps) that belong to it.
    /// </summary>
    public class Realm
    {
        /// <summary>
        /// The playfields of the realm's playfield set, in the order of mapdata.xml.
        /// </summary>
        private List<Playfield> playfields_ = new List<Playfield>();

        public Realm() { }

        /// <summary>
        /// Realms marked as debug realms are dropped when the realm data is loaded.
        /// </summary>
        public bool Debug { get; set; }

        /// <summary>
        /// Must equal the realmId of the realm's quest series.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Name of the realm map picture, loaded as "screens/" + MapName. Empty means no map.
        /// </summary>
        public string MapName { get; set; }

        /// <summary>
        /// The realm name, also the key by which the realm is looked up.
        /// </summary>
        public string Name { get; set; }

        public List<Playfield> Playfields
        {
            get { return playfields_; }
        }

        /// <summary>
        /// The character level needed to enter the realm.
        /// </summary>
        public int RequiredLevel { get; set; }

        /// <summary>
        /// The quest series that must be completed to enter the realm; 0 means none.
        /// </summary>
        public int RequiredQuestSeries { get; set; }

        /// <summary>
        /// Adds a playfield to the realm's playfield set and makes the realm known to it.
        /// </summary>
        public void AddPlayfield(Playfield p)
        {
            p.Realm = this;
            playfields_.Add(p);
        }

        /// <summary>
        /// Starts the realm's playfield set; the playfields added afterwards belong to it.
        /// </summary>
        public void CreatePlayfieldSet(string name)
        {
            playfields_ = new List<Playfield>();
        }

        /// <summary>
        /// Frees all playfields of the realm. The realm cannot be used afterwards.
        /// </summary>
        public void Free()
        {
            foreach (Playfield p in playfields_)
            {
                p.Free();
            }

            playfields_.Clear();
            playfields_ = null;
        }

        /// <summary>
        /// Returns the playfield with the given map id, or null if the realm has none.
        /// </summary>
        public Playfield GetPlayfield(int mapId)
        {
            foreach (Playfield p in playfields_)
            {
                if (p.MapInfo.MapId == mapId)
                    return p;
            }

            return null;
        }

        /// <summary>
        /// Sets up the objects, creatures and items of every playfield of the realm, so that
        /// teleporter destinations and wormhole terminals on maps not yet entered can be found.
        /// The tile data of each map is dropped again until the map is entered.
        /// </summary>
        public void Initialize()
        {
            foreach (Playfield p in playfields_)
            {
                p.PreInitializedMap();
            }
        }
    }
}
