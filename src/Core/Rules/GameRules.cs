using MMO.Client.Unity;

namespace Core.Rules
{
    // Rules of the battle
    public class GameRules
    {
        public Item LocalPlayer { get; set; }
    }
}
