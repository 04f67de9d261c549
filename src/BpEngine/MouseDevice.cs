using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BpEngine
{
    /// <summary>
    /// Polls the mouse once per Update. ButtonPressed is raised for each button that went down
    /// since the last Update and ButtonReleased for each that went up. Delta is the movement of
    /// the pointer since the last Update, in window pixels. The sender is this device.
    /// </summary>
    public class MouseDevice
    {
        private static readonly MouseButtons[] allButtons_ =
        {
            MouseButtons.LeftButton, MouseButtons.MiddleButton, MouseButtons.RightButton
        };

        private MouseState previousState_;
        private MouseState currentState_;

        public event InputEventHandler<MouseButtons, MouseState> ButtonPressed;
        public event InputEventHandler<MouseButtons, MouseState> ButtonReleased;

        /// <summary>
        /// Buttons already down when the device is made count as held, not as pressed.
        /// </summary>
        public MouseDevice()
        {
            currentState_ = Mouse.GetState();
            previousState_ = currentState_;
        }

        public Vector2 Delta { get; set; }

        public void Update()
        {
            previousState_ = currentState_;
            currentState_ = Mouse.GetState();

            Delta = new Vector2(currentState_.X - previousState_.X, currentState_.Y - previousState_.Y);

            foreach (MouseButtons button in allButtons_)
            {
                bool down = IsDown(currentState_, button);
                bool wasDown = IsDown(previousState_, button);

                if (down && !wasDown)
                {
                    Raise(ButtonPressed);
                }
                else if (!down && wasDown)
                {
                    Raise(ButtonReleased);
                }
            }
        }

        public bool IsButtonDown(MouseButtons button)
        {
            return IsDown(currentState_, button);
        }

        private static bool IsDown(MouseState state, MouseButtons button)
        {
            switch (button)
            {
                case MouseButtons.LeftButton:
                    return state.LeftButton == ButtonState.Pressed;
                case MouseButtons.MiddleButton:
                    return state.MiddleButton == ButtonState.Pressed;
                default:
                    return state.RightButton == ButtonState.Pressed;
            }
        }

        private void Raise(InputEventHandler<MouseButtons, MouseState> handler)
        {
            if (handler != null)
            {
                handler(this, new InputDeviceEventArgs<MouseButtons, MouseState>(currentState_));
            }
        }
    }
}
