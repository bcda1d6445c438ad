/*
 * Shared enums: an item's life state, a weapon's state, and the one AI request kind, nested in a
 * class.
 */
namespace MMO.Common
{
    public enum EItemStates
    {
        Alive,
        Dead,
    }
}

namespace MMO.Common.Operations
{
    public enum EWeaponState
    {
        Off,
        Begin,
        Cooldown,
    }
    //=====================================================
    public class Cl2Sv_AiRequest
    {
        public enum EAiReqType
        {
            AttackPlayer,
        }
    }
}
