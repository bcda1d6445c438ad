using UnityEngine;
using Core.Rules;
using MMO.Client.Unity.Plugs;

namespace Core
{
    // The game: the connection to the server and the rules of the battle
    public class Game : MonoBehaviour
    {
        public static Game Instance { get; private set; }
        //=====================================================
        public NetGame NetGame { get; private set; }
        //=====================================================
        public GameRules Rules { get; private set; }
        //=====================================================
        void Awake()
        {
            Instance = this;
            NetGame = new NetGame();
            Rules = new GameRules();
        }
    }
}
