using BpEngine;

using Battlepaths.Util;

namespace Battlepaths
{
	/// <summary>
	/// Contains running info relevant to the GUI.
	/// </summary>
	public class GameInfo
	{
		public bool CreateCharacter { get; set; }

        ///<summary>
        ///Stores information about the last loaded realm in case the game gets suspended and has to be reloaded. (This is part of Battlepaths.sav)
        ///</summary>
		public string Realm { get; set; } 
		/// <summary>
		/// Which save slot the running game reads and writes.
		/// </summary>
		public int SaveGameSlot { get; set; }
	}
}
