/*
 * Gives static access to the shared MaterialTrackerEngine through Engine; the class itself cannot
 * be constructed from outside.
 */
using MelraVia.MT;

namespace MelraVia.MT
{
    public sealed class MTApp
    {
        private static readonly MTApp instance = new MTApp();

        private MTApp()
        {
        }

        public static MaterialTrackerEngine Engine
        {
            // Eagerly initialized singleton
            get { return MaterialTrackerEngine.Instance(); }
        }
    }
}
