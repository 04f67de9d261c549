// Stand-in for the EasyStorage library (save devices on the console's storage), because it is not
// served for Linux/.NET. It holds only the members the game calls. A device is a folder on disk:
// the folder named by the environment variable GAME_SAVE_DIR, else "Game" under the local
// application data folder; each container is a folder in it and each file a real file.
using System;
using System.IO;

using Microsoft.Xna.Framework;

namespace EasyStorage
{
    public enum Language
    {
        English,
    }

    public enum SaveDeviceEventResponse
    {
        Nothing,
        Force,
    }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    public static class EasyStorageSettings
    {
        /// <summary>
        /// The stand-in shows no prompts of its own, so it has no text to translate.
        /// </summary>
        public static void SetSupportedLanguages(Language language)
        {
        }
    }

    /// <summary>
    /// What both devices share: the folder, and loading and saving files in its containers.
    /// </summary>
    public abstract class SaveDevice
    {
        private string folder_;

        /// <summary>
        /// Never raised: a folder on disk is not unplugged.
        /// </summary>
#pragma warning disable CS0067 // declared for the game's handlers, never raised
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;
#pragma warning restore CS0067

        public bool IsReady
        {
            get { return folder_ != null; }
        }

        /// <summary>
        /// There is only one device, so it is selected at once without asking.
        /// </summary>
        public virtual void PromptForDevice()
        {
            string folder = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
            }
            Directory.CreateDirectory(folder);
            folder_ = folder;
        }

        /// <summary>
        /// Nothing to do: no prompt is ever pending and the device does not change.
        /// </summary>
        public void Update(GameTime gameTime)
        {
        }

        /// <summary>
        /// Throws FileNotFoundException when the file does not exist, as a real device does.
        /// </summary>
        public void Load(string container, string file, Action<Stream> action)
        {
            using (FileStream stream = File.Open(FilePath(container, file), FileMode.Open, FileAccess.Read))
            {
                action(stream);
            }
        }

        /// <summary>
        /// Creates the file, or empties it, before the action writes it.
        /// </summary>
        public void Save(string container, string file, Action<Stream> action)
        {
            Directory.CreateDirectory(ContainerPath(container));
            using (FileStream stream = File.Open(FilePath(container, file), FileMode.Create, FileAccess.Write))
            {
                action(stream);
            }
        }

        protected string ContainerPath(string container)
        {
            return Path.Combine(folder_, container);
        }

        private string FilePath(string container, string file)
        {
            return Path.Combine(ContainerPath(container), file);
        }
    }

    /// <summary>
    /// The save device of the player who holds the controller.
    /// </summary>
    public class PlayerSaveDevice : SaveDevice
    {
        public PlayerSaveDevice(PlayerIndex player)
        {
            Player = player;
        }

        public event EventHandler DeviceSelected;

        /// <summary>
        /// Never raised: the device is selected without a selector the player could cancel.
        /// </summary>
#pragma warning disable CS0067 // declared for the game's handlers, never raised
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
#pragma warning restore CS0067

        public PlayerIndex Player { get; private set; }

        public override void PromptForDevice()
        {
            base.PromptForDevice();
            if (DeviceSelected != null)
            {
                DeviceSelected(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The bare names of the files in the container; a container not written yet is empty.
        /// </summary>
        public string[] GetFiles(string container)
        {
            string path = ContainerPath(container);
            Directory.CreateDirectory(path);

            string[] files = Directory.GetFiles(path);
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = Path.GetFileName(files[i]);
            }
            return files;
        }
    }

    /// <summary>
    /// The save device every player shares.
    /// </summary>
    public class SharedSaveDevice : SaveDevice
    {
    }
}
