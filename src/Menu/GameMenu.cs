/*
 * Holds one menu page: its title, id, the id to go back to, and its entries, which get a link back
 * to the page when added. Selecting by caption runs the entry and returns the id of the next page,
 * or -1.
 */
using System.Collections.Generic;
using System.Linq;

namespace Battlepaths.Menu
{
    public class GameMenu
    {
        public int BackId { get; set; }
        public List<GameMenuEntry> Entries { get { return entries_; } }
        public int Id { get; set; }
        public bool IsSettingsMenu { get; set; }
        public string Title { get; set; }

        public GameMenuNavigation Parent { get; set; }
        /// <summary>
        /// Private backing list; Entries returns this same list, so callers can change it directly.
        /// </summary>
        private List<GameMenuEntry> entries_ { get; set;}

        public GameMenu(string title, int id, int backId, bool isSettingsMenu, GameMenuNavigation parent)
        {
            BackId=backId;
            entries_=new List<GameMenuEntry>();
            Id=id;
            Title=title;
            IsSettingsMenu=isSettingsMenu;
            Parent = parent;
        }

        public void AddGameMenuEntry(GameMenuEntry entry)
        {
            entries_.Add(entry);
            // Each entry keeps a link to the page it was added to; adding it to a second page
            // moves that link.
            entry.GameMenu=this;
        }

        public List<string> GetEntriesAsStringList()
        {
            List<string> result=new List<string>();
            foreach(GameMenuEntry entry in entries_)
            {
                result.Add(entry.Caption);
            }

            return result;
        }

        /// <summary>
        /// Only the first entry with an equal caption is checked; if it is deactivated the result
        /// is -1 and later entries with the same caption are not tried.
        /// </summary>
        public int SelectEntry(string caption)
        {
            foreach(GameMenuEntry entry in entries_)
            {
                if(entry.Caption==caption)
                {
                    if(!entry.Deactivated)
                    {
                        entry.Select();
                        return entry.NextMenuId;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }

            return -1;
        }
    }
}
