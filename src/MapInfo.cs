/*
 * Holds settings for one map as settable properties: file name, display name, id, a Vector2
 * marker, picture and playlist numbers, and NoExp and IsOversized flags.
 */
using Microsoft.Xna.Framework;


namespace Battlepaths
{
    public class MapInfo
    {
        public string Filename { get; set; }
        public bool IsHomeVillage { get; set; }
        public string Name { get; set; }
        public int MapId { get; set; }
        public Vector2 Marker { get; set; }
        public bool NoExp { get; set; }
        public bool IsOversized { get; set; }
        public int PictureId { get; set; }
        public int Playlist { get; set; }
    }
}
