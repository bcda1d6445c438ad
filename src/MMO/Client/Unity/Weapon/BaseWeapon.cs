/*
 * Keeps a weapon's ids, owner and state, and lets attacks through only outside Cooldown. Setting
 * State stores the new value and then raises onChangeState with the previous one. TryAttack sends
 * Cl2Sv_Attack through the NetGame of Core.Game.Instance, carrying this weapon's Id.
 */
using System;
using UnityEngine;
using MMO.Client.Unity.Operations;
using MMO.Common.Operations;

namespace MMO.Client.Unity.Weapon
{
    // A weapon of an item as the server gives it; the server's events set its State
    public class BaseWeapon
    {
        private EWeaponState m_state;

        /// <summary>
        /// Handlers get the state from before the change; the new one can already be read from
        /// State.
        /// </summary>
        public event Action<EWeaponState> onChangeState;

        //=====================================================
        public int Id { get; set; }
        public int WeaponTypeId { get; set; }
        public int BulletId { get; set; }
        public Item Owner { get; set; }
        //=====================================================
        public EWeaponState State
        {
            get { return m_state; }
            set
            {
                // The old value is saved before the overwrite so it can be passed on; the event
                // fires even when the value does not change.
                EWeaponState oldState = m_state;
                m_state = value;
                if (onChangeState != null)
                    onChangeState(oldState);
            }
        }
        //=====================================================
        public bool IsCanAttack()
        {
            // Off and Begin both allow an attack; only Cooldown blocks it.
            return m_state != EWeaponState.Cooldown;
        }
        //=====================================================
        // Sends one shot request to the server
        public void TryAttack(Vector3 position, Vector3 direction, int slot, bool urgent, int targetId)
        {
            // Game.Awake must have run first; while Game.Instance is null, this access throws
            // NullReferenceException.
            if (IsCanAttack())
                Cl2Sv_Attack.SendRequest(Core.Game.Instance.NetGame, Id, position, direction, slot, urgent, targetId);
        }
    }
}
