// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (the console's guide and sign-in
// service), because MonoGame does not have it and it is not served for Linux/.NET. It holds only
// the members the game calls: a message box answers at once with its focused button, there is
// no store and no sign-in service.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        Alert,
    }

    public static class Guide
    {
        /// <summary>
        /// Always false: a message box here closes as soon as it is shown.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Writes the message to the console and completes at once, as if the player had taken
        /// the focused button; the callback runs before this returns.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title);
            Console.WriteLine(text);

            MessageBoxResult result = new MessageBoxResult(focusButton, state);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((MessageBoxResult)result).Button;
        }

        /// <summary>
        /// There is no store: nothing is shown and nothing is bought.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        private class MessageBoxResult : IAsyncResult
        {
            private ManualResetEvent waitHandle_;

            public MessageBoxResult(int? button, object state)
            {
                Button = button;
                AsyncState = state;
            }

            public int? Button { get; private set; }

            public object AsyncState { get; private set; }

            public WaitHandle AsyncWaitHandle
            {
                get
                {
                    if (waitHandle_ == null)
                    {
                        waitHandle_ = new ManualResetEvent(true);
                    }
                    return waitHandle_;
                }
            }

            public bool CompletedSynchronously
            {
                get { return true; }
            }

            public bool IsCompleted
            {
                get { return true; }
            }
        }
    }

    public class SignedInGamer
    {
        /// <summary>
        /// Never raised: without a sign-in service nobody signs out.
        /// </summary>
#pragma warning disable CS0067 // declared for the game's handlers, never raised
        public static event EventHandler<SignedOutEventArgs> SignedOut;
#pragma warning restore CS0067

        public PlayerIndex PlayerIndex { get; set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; set; }
    }
}
