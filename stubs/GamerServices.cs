// Stand-in for Microsoft.Xna.Framework.GamerServices (Xbox LIVE sign-in, the Guide and the
// marketplace), which has no package: nobody is signed in, the Guide never shows, and the game is
// unpaid (trial mode) unless a test itself sets Guide.SimulateTrialMode to false.
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public static class Guide
    {
        public static bool IsVisible { get { return false; } }

        /// <summary>Unpaid unless a test sets it: no start, setting or variable does.</summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        /// <summary>Nothing can be bought here.</summary>
        public static void ShowMarketplace(PlayerIndex player) { }
    }

    public abstract class Gamer
    {
        public string Gamertag { get; protected set; }

        public static ReadOnlyCollection<SignedInGamer> SignedInGamers { get; } =
            new ReadOnlyCollection<SignedInGamer>(new SignedInGamer[0]);
    }

    public class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex { get; private set; }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return false; } }
    }
}
