using System;

namespace BpEngine
{
    /// <summary>
    /// The mouse buttons, as the mouse device reports them.
    /// </summary>
    public enum MouseButtons
    {
        LeftButton,
        MiddleButton,
        RightButton
    }

    public delegate void InputEventHandler<TButton, TState>(object sender, InputDeviceEventArgs<TButton, TState> e);

    /// <summary>
    /// Raised once for each button whose state changed (or that is held); State is the whole
    /// device state of this update.
    /// </summary>
    public class InputDeviceEventArgs<TButton, TState> : EventArgs
    {
        public InputDeviceEventArgs(TState state)
        {
            State = state;
        }

        public TState State { get; set; }
    }
}
