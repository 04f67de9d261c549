using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace Battlepaths.Sound
{
    /// <summary>
    /// Plays the music set of the current map through the MediaPlayer. A set is one song, the
    /// asset "Music/playlist" + number; a set without an asset plays no music.
    /// </summary>
    public static class MusicMaster
    {
        private static bool active_ = true;
        private static int playlist_;
        private static Song song_;
        /// <summary>
        /// Set when another set was selected, so the next update starts its song.
        /// </summary>
        private static bool songChanged_;
        private static int framesSinceUpdate_;

        public static Game Game { get; set; }

        /// <summary>
        /// False pauses the music; true lets the next update resume it.
        /// </summary>
        public static bool Active
        {
            get
            {
                return active_;
            }
            set
            {
                active_ = value;
                if (!active_ && MediaPlayer.State == MediaState.Playing)
                {
                    MediaPlayer.Pause();
                }
            }
        }

        /// <summary>
        /// Maps that share a set keep its song running across a level change.
        /// </summary>
        public static void SelectMusicSet(int playlist)
        {
            if (playlist == playlist_)
            {
                return;
            }

            playlist_ = playlist;
            songChanged_ = true;
            try
            {
                song_ = Game.Content.Load<Song>("Music/playlist" + playlist);
            }
            catch (ContentLoadException)
            {
                song_ = null;
            }
        }

        /// <summary>
        /// Called every frame; does its work every Constants.MusicMasterUpdateFrequency frames.
        /// </summary>
        public static void Update()
        {
            framesSinceUpdate_++;
            if (framesSinceUpdate_ < Constants.MusicMasterUpdateFrequency)
            {
                return;
            }
            framesSinceUpdate_ = 0;

            if (!active_)
            {
                return;
            }

            if (song_ == null)
            {
                // The selected set has no song: whatever played before stops.
                if (MediaPlayer.State != MediaState.Stopped)
                {
                    MediaPlayer.Stop();
                }
                return;
            }

            // GameState.MusicVolume runs from 0 to 100, the MediaPlayer takes 0 to 1.
            MediaPlayer.Volume = GameState.MusicVolume / 100.0f;

            if (songChanged_ || MediaPlayer.State == MediaState.Stopped)
            {
                songChanged_ = false;
                MediaPlayer.IsRepeating = true;
                MediaPlayer.Play(song_);
            }
            else if (MediaPlayer.State == MediaState.Paused)
            {
                MediaPlayer.Resume();
            }
        }
    }
}
