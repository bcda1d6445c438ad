/*
 * Static classes that wrap client requests, each with a SendRequest that passes its arguments
 * unchanged and in parameter order to NetGame.SendOperation, after an operation name taken from
 * the class's own name through nameof. These class names repeat types in MMO.Common.Operations, so
 * the AI request must name its enum by the full namespace; the bare name would resolve to the
 * client class itself.
 */
using UnityEngine;
using MMO.Client.Unity.Plugs;
using MMO.Common.Operations;

namespace MMO.Client.Unity.Operations
{
    // Requests of the client to the server, each one operation handed to the NetGame
    public static class Cl2Sv_ChangeWeaponState
    {
        public static void SendRequest(NetGame netGame, int weaponId, byte slot, EWeaponState state)
        {
            // nameof gives the bare class name, so renaming a class changes the operation name
            // handed to NetGame.
            netGame.SendOperation(nameof(Cl2Sv_ChangeWeaponState), weaponId, slot, state);
        }
    }
    //=====================================================
    public static class Cl2Sv_AiRequest
    {
        public static void SendRequest(NetGame netGame, int itemId, MMO.Common.Operations.Cl2Sv_AiRequest.EAiReqType type,
            Vector3 from, Vector3 to, object extra)
        {
            netGame.SendOperation(nameof(Cl2Sv_AiRequest), itemId, type, from, to, extra);
        }
    }
    //=====================================================
    public static class Cl2Sv_Attack
    {
        public static void SendRequest(NetGame netGame, int weaponId, Vector3 position, Vector3 direction, int slot, bool urgent, int targetId)
        {
            netGame.SendOperation(nameof(Cl2Sv_Attack), weaponId, position, direction, slot, urgent, targetId);
        }
    }
}
