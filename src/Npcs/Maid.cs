/*
 * Shows a level-dependent greeting above this NPC when a player interacts and it has not already
 * been poked, taking the text from a table keyed by minimum player level and playing an extra
 * sound at level 30 or above.
 */
using System.Collections.Generic;
using Battlepaths.Util;
using Battlepaths.Sound;

namespace Battlepaths.Npcs
{
    class Maid : NpcBase
    {
        private Dictionary<int, string> maidText = new Dictionary<int, string> {
        {1, "%gWho are you?"},
        {5, "%gOh, it's you..."},
            {12, "%gHey Rick."},
        {20, "%gHi there!"},
        {30, "%gHello, handsome hero!"}
        };

        public Maid(Playfield playfield, IntTupel position, int spriteId, int flag)
            : base(playfield, position, spriteId)
        {
        }

        public override void Interact(Creatures.Player p)
        {
            base.Interact(p);

            if (!isPoked_)
            {
                string message = maidText[GetMaidTextId(p.Attributes.Level)];

                AddEffectAnimation(new Animatable(1200, 0, 1, 1, message, false, false, null, false,
                    new IntTupel(0, 30), 1, false));

                if (p.Attributes.Level >= 30)
                {
                    SfxMaster.PlaySound("maidA");
                }
            }
        }

        /// <summary>
        /// Keeps the last key met during enumeration that is at most the level; with keys met in
        /// the listed order, level 15 gives 12 and level 30 gives 30.
        /// </summary>
        private int GetMaidTextId(int playerLevel)
        {
            int maidTextId = 0;

            foreach (int key in maidText.Keys)
            {
                if (key <= playerLevel)
                {
                    maidTextId = key;
                }
            }

            return maidTextId;
        }
    }
}
