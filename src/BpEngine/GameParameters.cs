namespace BpEngine
{
    public static class GameParameters
    {
        /// <summary>
        /// Size in pixels of a map tile and of a sprite-sheet cell (the same as
        /// Constants.TileSize).
        /// </summary>
        public static int GridSize = 80;
    }
}
