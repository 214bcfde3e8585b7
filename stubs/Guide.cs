// Stand-in for XNA GamerServices' Guide (not part of MonoGame). It shows nothing: no profile is
// signed in, and the game stays in trial mode unless a test sets SimulateTrialMode itself.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Alert,
    }

    public static class Guide
    {
        /// <summary>
        /// Unpaid by default; only a test changes it.
        /// </summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary>
        /// No system overlay is ever shown here.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text,
            string[] buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return null;
        }

        /// <summary>
        /// There is no marketplace: nothing can be bought.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// There is no sign-in: no profile ever signs in.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }
    }
}
