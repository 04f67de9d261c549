/*
 * Declares three small types: a guard naming a destination level with a required quest series and
 * quest Id, the four move directions plus None, and the tutorial tasks.
 */
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using BpEngine;
using Battlepaths.Creatures;
using Battlepaths.Items;
using Battlepaths.Objects;
using Battlepaths.Screens;
using Battlepaths.Sound;
using Battlepaths.Screens.Drawers;

namespace Battlepaths
{
    public struct LevelChangeGuard
    {
        public int destinationLevel;
        public int requiredQuestSeriesId;
        public int requiredQuestId;
    }

    public enum MoveCommand
    {
        None,
        Up,
        Down,
        Left,
        Right,
    }

    public enum TutorialTask
    {
        OpenInventory,
        VisitShop,
        GetQuest,
        ViewQuestLog,
        OpenRealmMap,
        VisitStorehouse,
        SkipTurn,
        PickUpItems,
        ShowSpecialSelection,
        /// <summary>
        /// None is listed last, so its value is the highest, not zero.
        /// </summary>
        None,
    }
}
