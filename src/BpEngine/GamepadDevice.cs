using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BpEngine
{
    /// <summary>
    /// Polls one game pad once per Update. ButtonPressed is raised for each button that went down
    /// since the last Update, ButtonReleased for each that went up, and ButtonHeld on every Update
    /// for each button that was already down and still is. The thumbstick directions count as
    /// buttons. The sender is this device.
    /// </summary>
    public class GamepadDevice
    {
        private static readonly Buttons[] allButtons_ =
            Enum.GetValues(typeof(Buttons)).Cast<Buttons>().Where(b => b != 0).ToArray();

        private PlayerIndex playerIndex_;
        private GamePadState previousState_;
        private GamePadState currentState_;

        public event InputEventHandler<Buttons, GamePadState> ButtonPressed;
        public event InputEventHandler<Buttons, GamePadState> ButtonHeld;
        public event InputEventHandler<Buttons, GamePadState> ButtonReleased;

        /// <summary>
        /// Buttons already down when the device is made count as held, not as pressed.
        /// </summary>
        public GamepadDevice(PlayerIndex playerIndex)
        {
            playerIndex_ = playerIndex;
            currentState_ = GamePad.GetState(playerIndex_);
            previousState_ = currentState_;
        }

        public void Update()
        {
            previousState_ = currentState_;
            currentState_ = GamePad.GetState(playerIndex_);

            foreach (Buttons button in allButtons_)
            {
                bool down = currentState_.IsButtonDown(button);
                bool wasDown = previousState_.IsButtonDown(button);

                if (down && wasDown)
                {
                    Raise(ButtonHeld);
                }
                else if (down)
                {
                    Raise(ButtonPressed);
                }
                else if (wasDown)
                {
                    Raise(ButtonReleased);
                }
            }
        }

        public bool WasButtonPressed(Buttons button)
        {
            return currentState_.IsButtonDown(button) && previousState_.IsButtonUp(button);
        }

        public bool WasButtonReleased(Buttons button)
        {
            return currentState_.IsButtonUp(button) && previousState_.IsButtonDown(button);
        }

        private void Raise(InputEventHandler<Buttons, GamePadState> handler)
        {
            if (handler != null)
            {
                handler(this, new InputDeviceEventArgs<Buttons, GamePadState>(currentState_));
            }
        }
    }
}
