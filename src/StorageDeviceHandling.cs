/*
 * Coordinates the player's and the shared save devices through EasyStorage. Device event handlers
 * only set flags or references. Update, called with the game time, pumps both devices and turns at
 * most one pending alert per call into a Guide message box. Saving errors take priority over
 * loading errors, and loading errors over disconnects. The message box callbacks then either set
 * GameState.GameReset or prompt for a new device, while WaitingForSaveDevice holds back new alerts
 * until a device reports ready and no Guide UI is visible.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using EasyStorage;

namespace Battlepaths
{
    public static class StorageDeviceHandling
    {
        /// <summary>
        /// The three alert flags are read and cleared by Update; DeviceDisconnected is the handler
        /// here that raises SaveDeviceDisconnectedAlert.
        /// </summary>
        public static bool LoadingErrorAlert;
        public static PlayerSaveDevice PlayerSaveDevice;
        public static SharedSaveDevice SharedSaveDevice;
        public static bool SaveDeviceDisconnectedAlert;
        public static bool SavingErrorAlert;
        public static bool WaitingForSaveDevice;

        /// <summary>
        /// Returns false when no instance exists, so callers need no null check of their own.
        /// </summary>
        public static bool SaveDeviceReady()
        {
            if (PlayerSaveDevice == null) return false;
            else return PlayerSaveDevice.IsReady;
        }

        public static void SetupStorageDevice()
        {
            EasyStorageSettings.SetSupportedLanguages(Language.English);
            // A new instance is made only when none exists or the player index changed, so
            // handlers are subscribed once per instance; otherwise the existing device is prompted
            // again.
            if (PlayerSaveDevice == null || PlayerSaveDevice.Player != GameState.PlayerIndex)
            {
                PlayerSaveDevice = new EasyStorage.PlayerSaveDevice(GameState.PlayerIndex);
                PlayerSaveDevice.DeviceSelectorCanceled += DeviceSelectorCanceled;
                PlayerSaveDevice.DeviceDisconnected += DeviceDisconnected;
                PlayerSaveDevice.DeviceSelected += DeviceSelected;
            }
            PlayerSaveDevice.PromptForDevice();
        }

        public static void SetupSharedStorageDevice()
        {
            EasyStorageSettings.SetSupportedLanguages(Language.English);
            SharedSaveDevice = new EasyStorage.SharedSaveDevice();
            SharedSaveDevice.DeviceDisconnected += SharedDeviceDisconnected;
            SharedSaveDevice.PromptForDevice();
        }

        /// <summary>
        /// Unsubscribes before dropping the reference, so an instance that is no longer used cannot
        /// reach these handlers.
        /// </summary>
        public static void RemoveStorageDeviceInstance()
        {
            if (PlayerSaveDevice != null)
            {
                PlayerSaveDevice.DeviceSelectorCanceled -= DeviceSelectorCanceled;
                PlayerSaveDevice.DeviceDisconnected -= DeviceDisconnected;
                PlayerSaveDevice.DeviceSelected -= DeviceSelected;
                PlayerSaveDevice = null;
            }
        }

        /// <summary>
        /// Disconnects are ignored while already waiting for a device or during a reset. Otherwise
        /// the response is set to Nothing, so EasyStorage itself takes no action and Update shows
        /// the message.
        /// </summary>
        public static void DeviceDisconnected(object device, SaveDeviceEventArgs e)
        {
            if (!WaitingForSaveDevice && !GameState.GameReset)
            {
                e.Response = SaveDeviceEventResponse.Nothing;
                SaveDeviceDisconnectedAlert = true;
            }
        }

        public static void DeviceSelected(object device, EventArgs e)
        {
            PlayerSaveDevice = (PlayerSaveDevice)device;
        }

        /// <summary>
        /// Answering a cancelled selector with Force keeps the player from going on without a
        /// device.
        /// </summary>
        public static void DeviceSelectorCanceled(object device, SaveDeviceEventArgs e)
        {
            e.Response = SaveDeviceEventResponse.Force;
        }

        /// <summary>
        /// Losing the shared device discards the shared stash content and the items marked in the
        /// inventory, and it does not prompt again.
        /// </summary>
        public static void SharedDeviceDisconnected(object device, SaveDeviceEventArgs e)
        {
            GameState.SharedStashContent.Clear();
            PlayerState.Player.Inventory.RemoveMarkedItems();
            SharedSaveDevice = null;
        }

        /// <summary>
        /// Option index 0 continues with a new device and index 1 quits; DeviceDisconnectedCallback
        /// relies on these indices.
        /// </summary>
        public static void ShowDeviceDisconnectedMessage() // in playfield
        {
            List<string> optionsList = new List<string>();
            optionsList.Add("Continue With Another Storage Device");
            optionsList.Add("Quit To Start Screen Without Saving");
            
            string message = "The storage device has been removed.";
            message += "\n\nYou can choose a new storage device";
                message += "\n(if there is only one storage device,\nthis will be selected automatically).";
                message += "\n\nBe aware that you might overwrite any\nsavegame slots on the new device!";
            Guide.BeginShowMessageBox("Battlepaths Message", message,
                optionsList, 0, MessageBoxIcon.Alert, 
                DeviceDisconnectedCallback, null);
        }

        public static void ShowDeviceDisconnectedMessageMainMenu() // in main menu
        {
            List<string> optionsList = new List<string>();
            optionsList.Add("OK");

            string message = "The storage device has been removed.";
            message += "\n\nThe game will return to the start screen.";
            
            Guide.BeginShowMessageBox("Battlepaths Message", message,
                optionsList, 0, MessageBoxIcon.Alert,
                DeviceDisconnectedCallbackMainMenu, null);
        }

        public static void ShowLoadingErrorMessage()
        {
            List<string> optionsList = new List<string>();
            optionsList.Add("Return To Start Screen");

            string message = "An error occured while reading from the\nstorage device.";
            message += "\n\nCheck your storage device and/or\ntry loading from another game slot.";
            Guide.BeginShowMessageBox("Battlepaths Message", message,
                optionsList, 0, MessageBoxIcon.Alert,
                LoadingErrorCallback, null);
        }

        /// <summary>
        /// Reuses DeviceDisconnectedCallback, so its two options behave exactly like those after a
        /// disconnect.
        /// </summary>
        public static void ShowSavingErrorMessage()
        {
            List<string> optionsList = new List<string>();
            optionsList.Add("Continue With Another Storage Device");
            optionsList.Add("Quit To Start Screen Without Saving");

            string message = "An error occured while writing to the storage device.";
            message += "\n\nYou can choose a new storage device";
                message += "\n(if there is only one storage device,\nthis will be selected automatically).";
                message += "\n\nBe aware that you might overwrite any\nsavegame slots on the new device!";
            Guide.BeginShowMessageBox("Battlepaths Message", message,
                optionsList, 0, MessageBoxIcon.Alert,
                DeviceDisconnectedCallback, null);
        }

        /// <summary>
        /// It has a single option, and its callback always resets the game and drops the device
        /// instance.
        /// </summary>
        public static void ShowSavingErrorMessageNoWayBack()
        {
            List<string> optionsList = new List<string>();
            optionsList.Add("Quit To Start Screen");

            string message = "An error occured while writing to the Storage Device.";
            message += "\n\nThe game will return to the start screen\nAll unsaved progess is lost.";
            Guide.BeginShowMessageBox("Battlepaths Message", message,
                optionsList, 0, MessageBoxIcon.Alert,
                SavingErrorCallback, null);
        }

        /// <summary>
        /// Device updates run first so that their events can raise flags in the same call; the
        /// else-if chain then shows at most one message box.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            if (PlayerSaveDevice != null) PlayerSaveDevice.Update(gameTime);
            if (SharedSaveDevice != null) SharedSaveDevice.Update(gameTime);

            if (SavingErrorAlert && !WaitingForSaveDevice)
            {
                SavingErrorAlert = false;
                // While WaitingForSaveDevice is set, all alerts are held back and
                // DeviceDisconnected ignores further events. It is cleared once the message is
                // closed and a device reports ready.
                WaitingForSaveDevice = true;
                ShowSavingErrorMessage();
                // Clearing the disconnect alert keeps a disconnect that came with the saving error
                // from opening a second box later.
                SaveDeviceDisconnectedAlert = false;
            }
            else if (LoadingErrorAlert && !WaitingForSaveDevice)
            {
                // Unlike the other branches, this one does not set WaitingForSaveDevice, because
                // its callback resets the game instead of waiting for a new device.
                ShowLoadingErrorMessage();
                LoadingErrorAlert = false;
                SaveDeviceDisconnectedAlert = false;
            }
            else if (SaveDeviceDisconnectedAlert && !WaitingForSaveDevice)
            {
                SaveDeviceDisconnectedAlert = false;
                WaitingForSaveDevice = true;
                // Pending save and return-to-menu requests are cancelled, since no device is
                // available to serve them.
                GameState.SaveGameTrigger = false;
                GameState.ReturnToMainMenuTrigger = false;

                if (PlayerState.PlayerOnPlayfield) ShowDeviceDisconnectedMessage();
                else ShowDeviceDisconnectedMessageMainMenu();
            }
            else if (WaitingForSaveDevice && SaveDeviceReady() && !Guide.IsVisible) WaitingForSaveDevice = false;
        }

        public static void DeviceDisconnectedCallback(IAsyncResult r)
        {
            // EndShowMessageBox returns null when the box is dismissed without a choice, and that
            // case is treated like option 0.
            int? option = Guide.EndShowMessageBox(r);

            if (option == 1 && option != null)
            {
                StorageDeviceHandling.PlayerSaveDevice = null; // to be sure
                GameState.GameReset = true;
                return;
            }
            else if (option == 0 || option == null)
            {
                // The old instance is unsubscribed and dropped first, so SetupStorageDevice makes
                // a fresh device with its handlers and prompts for it.
                StorageDeviceHandling.RemoveStorageDeviceInstance();
                StorageDeviceHandling.SetupStorageDevice();
            }
        }

        /// <summary>
        /// The result is ignored, because the main-menu box offers only OK.
        /// </summary>
        public static void DeviceDisconnectedCallbackMainMenu(IAsyncResult r)
        {
            StorageDeviceHandling.PlayerSaveDevice = null; // to be sure
            GameState.GameReset = true;
        }

        public static void LoadingErrorCallback(IAsyncResult r)
        {
            Guide.EndShowMessageBox(r);
            GameState.GameReset = true;
            StorageDeviceHandling.RemoveStorageDeviceInstance();
        }

        public static void SavingErrorCallback(IAsyncResult r)
        {
            Guide.EndShowMessageBox(r);
            GameState.GameReset = true;
            StorageDeviceHandling.RemoveStorageDeviceInstance();
        }
    }
}
