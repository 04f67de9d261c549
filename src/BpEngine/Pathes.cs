namespace BpEngine
{
    /// <summary>
    /// Content folders, to be put in front of an asset name.
    /// </summary>
    public static class Pathes
    {
        public static string Fonts = "Fonts/";
        public static string Screens = "Screens/";
    }
}
