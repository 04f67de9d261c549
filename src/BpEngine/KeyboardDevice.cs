using System.Linq;
using Microsoft.Xna.Framework.Input;

namespace BpEngine
{
    /// <summary>
    /// Polls the keyboard once per Update. KeyPressed is raised for each key that went down since
    /// the last Update, KeyReleased for each that went up, and KeyHeld on every Update for each key
    /// that was already down and still is; the sender is this device.
    /// </summary>
    public class KeyboardDevice
    {
        private KeyboardState previousState_;
        private KeyboardState currentState_;

        public event InputEventHandler<Keys, KeyboardState> KeyPressed;
        public event InputEventHandler<Keys, KeyboardState> KeyHeld;
        public event InputEventHandler<Keys, KeyboardState> KeyReleased;

        /// <summary>
        /// Keys already down when the device is made count as held, not as pressed.
        /// </summary>
        public KeyboardDevice()
        {
            currentState_ = Keyboard.GetState();
            previousState_ = currentState_;
        }

        public void Update()
        {
            previousState_ = currentState_;
            currentState_ = Keyboard.GetState();

            Keys[] down = currentState_.GetPressedKeys();
            Keys[] wasDown = previousState_.GetPressedKeys();

            foreach (Keys key in down)
            {
                if (wasDown.Contains(key))
                {
                    Raise(KeyHeld);
                }
                else
                {
                    Raise(KeyPressed);
                }
            }

            foreach (Keys key in wasDown)
            {
                if (!down.Contains(key))
                {
                    Raise(KeyReleased);
                }
            }
        }

        public bool IsKeyDown(Keys key)
        {
            return currentState_.IsKeyDown(key);
        }

        public bool WasKeyPressed(Keys key)
        {
            return currentState_.IsKeyDown(key) && previousState_.IsKeyUp(key);
        }

        public bool WasKeyReleased(Keys key)
        {
            return currentState_.IsKeyUp(key) && previousState_.IsKeyDown(key);
        }

        private void Raise(InputEventHandler<Keys, KeyboardState> handler)
        {
            if (handler != null)
            {
                handler(this, new InputDeviceEventArgs<Keys, KeyboardState>(currentState_));
            }
        }
    }
}
