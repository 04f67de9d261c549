/*
 * Holds the specials read once from content/data/specials.xml when the class is first used, and
 * looks them up by exact, case-sensitive name.
 */
using System.Collections.Generic;
using System;
using Battlepaths.Creatures;
using Battlepaths.Util;

namespace Battlepaths.Specials
{
    internal static class SpecialsManager
    {
        #region Fields
        static List<Special> specials_;
        #endregion

        #region Methods

        static SpecialsManager()
        {
            specials_ = SpecialsLoader.LoadFromFile("content/data/specials.xml");
        }

        /// <summary>
        /// Linear search returning the first special with that name, or null when none matches.
        /// </summary>
        public static Special GetSpecialByName(string name)
        {
            foreach (Special special in specials_)
            {
                if (special.Name == name)
                    return special;
            }
            return null;
        }
        #endregion

        public delegate void TileSelectionEventHandler(object sender, TileSelectEventArgs e);

        public class TileSelectEventArgs : EventArgs
        {
        }
    }
}
