/**
 * Battlepaths
 * PlayfieldArchive.cs
 * Provides all information about available maps and how to load them.
 */
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;

using System;

namespace Battlepaths
{
	/// <summary>
	/// Provides all information about available maps and how to load them.
	/// </summary>
	public static class PlayfieldArchive
	{
		// All available realms with their playfields, as set in mapdata.xml.
		private static List<Realm> realms_ = null;
		/// <summary>
		/// Returns the realm list.
		/// </summary>
		public static List<Realm> Realms { get { return realms_; } }

		/// <summary>
		/// Takes the playfield data xml file and loads all available maps information from it.
		/// </summary>
		public static void LoadRealmData()
		{
			// Delete existing data
			if (realms_ != null)
			{
				// Realms from an earlier load are freed before the list is replaced, so calling
				// this again does not keep old map data alive.
				for (int i = 0; i < realms_.Count; i++)
				{
					realms_[i].Free();
					realms_[i] = null;
				}
			}

			realms_ = new List<Realm>();

			// Open the meta data file
			using (XmlReader masterReader = XmlReader.Create("Content/Data/mapdata.xml"))
			{
				Realm currentRealm = null;

				//Load all realms and their playfields
				while (masterReader.Read())
				{
					if (masterReader.NodeType == XmlNodeType.Element)
					{
						switch (masterReader.Name)
						{
							case "Realm":
								{
									// A Realm element starts a new current realm; the Mapset and
									// Map elements that follow attach to it, so they must come
									// after it in the file.
									currentRealm = new Realm();
									if (realms_ == null)
										realms_ = new List<Realm>();

									realms_.Add(currentRealm);

									while (masterReader.MoveToNextAttribute())
									{
										// Attributes may appear in any order; unknown ones are
										// ignored.
										if (masterReader.Name == "name")
											currentRealm.Name = masterReader.Value;
										else if (masterReader.Name == "id")
											currentRealm.Id = Int32.Parse(masterReader.Value);
										else if (masterReader.Name == "requiredLevel")
											currentRealm.RequiredLevel = Convert.ToInt32(masterReader.Value);
										else if (masterReader.Name == "requiredQuestSeries")
											currentRealm.RequiredQuestSeries = Convert.ToInt32(masterReader.Value);
										else if (masterReader.Name == "map")
											currentRealm.MapName = masterReader.Value;
										else if (masterReader.Name == "debug")
											currentRealm.Debug = Convert.ToBoolean(masterReader.Value);
									}

									break;
								}

							case "Mapset":
								{
									// The return value of MoveToAttribute is not checked, so a
									// missing name attribute leaves the reader on the element and
									// its value is used instead.
									masterReader.MoveToAttribute("name");
									currentRealm.CreatePlayfieldSet(masterReader.Value);

									break;
								}

							case "Map":
								{
									Playfield p = new Playfield();

									// The name, id, pictureId, file and playlist attributes are
									// required; a missing numeric one makes the parse throw and
									// stops the whole load.
									masterReader.MoveToAttribute("name");
									p.MapInfo.Name = masterReader.Value;
									masterReader.MoveToAttribute("id");
									p.MapInfo.MapId = Convert.ToInt32(masterReader.Value);
									masterReader.MoveToAttribute("pictureId");
									p.MapInfo.PictureId = Convert.ToInt32(masterReader.Value);
									masterReader.MoveToAttribute("file");
									p.MapInfo.Filename = masterReader.Value;
									masterReader.MoveToAttribute("playlist");
									p.MapInfo.Playlist = Int32.Parse(masterReader.Value);

									// Optional flags keep their defaults when absent.
									if (masterReader.MoveToAttribute("noExp"))
										p.MapInfo.NoExp = Boolean.Parse(masterReader.Value);
									if (masterReader.MoveToAttribute("homeVillage"))
										p.MapInfo.IsHomeVillage = Boolean.Parse(masterReader.Value);
									if (masterReader.MoveToAttribute("oversize"))
										p.MapInfo.IsOversized = Boolean.Parse(masterReader.Value);
									if (masterReader.MoveToAttribute("marker"))
									{
										// The marker is given as "x,y" in whole numbers.
										string[] vals = masterReader.Value.Split(',');
										p.MapInfo.Marker = new Vector2(Int32.Parse(vals[0]), Int32.Parse(vals[1]));
									}

									currentRealm.AddPlayfield(p);

									break;
								}
						}
					}
				}
			}

			// Realms flagged debug are dropped, because the local switch that would keep them
			// stays false.
			RemoveDebugRealms();

			System.GC.Collect();
		}

		private static void RemoveDebugRealms()
		{
			bool debugRealmActive = false;

			List<Realm> newRealms = new List<Realm>();
			foreach (Realm r in realms_)
			{
				if (!r.Debug || debugRealmActive)
					newRealms.Add(r);
			}

			realms_ = newRealms;
		}

		/// <summary>
		/// Returns the playfield of the given level from the realm with the given name.
		/// </summary>
		public static Playfield GetPlayfield(string realmName, int level)
		{
			Realm realm = null;
			// When several realms share a name, the last match wins. An unknown name leaves realm
			// null and throws on the next line.
			foreach (Realm r in realms_)
			{
				if (r.Name == realmName)
					realm = r;
			}

			return realm.GetPlayfield(level);
		}

		/// <summary>
		/// Returns the realm with the given name, or null if there is none.
		/// </summary>
		public static Realm GetRealm(string name)
		{
			Realm result = null;

			foreach (Realm r in realms_)
			{
				if (r.Name == name)
					result = r;
			}

			return result;
		}

		/// <summary>
		/// Returns a list containing all realms.
		/// </summary>
		/// <returns>A List of Realm.</returns>
		public static List<Realm> GetRealmList()
		{
			List<Realm> result = null;

			// A missing or empty realm list yields null rather than an empty list. The result is a
			// shallow copy, so callers can change it without touching the archive.
			if (realms_ != null && realms_.Count > 0)
			{
				result = new List<Realm>();
				foreach (Realm r in realms_)
					result.Add(r);
			}

			return result;
		}
	}
}
