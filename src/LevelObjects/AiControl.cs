/*
 * Lets an AI-driven ship ask the server for an attack. ForeignPlayer.Update calls OnUpdate every
 * frame, CheckAttack acts at most once per 0.4 s of Time.time, and Attack sends one
 * Cl2Sv_AiRequest from the owner's first weapon slot. A check needs a living local player, then
 * targets the first other item within 30 units that no MapCell collider hides.
 */
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.Operations;
using UnityEngine;
using Core;
using System.Collections.Generic;

namespace LevelObjects
{
    public class AiControl 
    {
        private ForeignPlayer m_owner;

        public AiControl(ForeignPlayer owner)
        {
            m_owner = owner;
        }

        public void Attack(Vector3 vTo)
        {
            MMO.Client.Unity.Operations.Cl2Sv_AiRequest.SendRequest(Game.Instance.NetGame, m_owner.Item.Id,
                MMO.Common.Operations.Cl2Sv_AiRequest.EAiReqType.AttackPlayer,
                m_owner.View.m_weaponSlots[0].transform.position, vTo,
                null);
        }

        /// <summary>
        /// Starts at 0, so the first check comes once Time.time reaches 0.4.
        /// </summary>
        float m_fOldAttackTime;

        public void OnUpdate(float fDt)
        {
            CheckAttack();
        }

        void CheckAttack()
        {
            if (Time.time - m_fOldAttackTime < 0.4f)
                return;
            // Updated before the player checks, so a check that finds no living player still uses
            // up its 0.4 s.
            m_fOldAttackTime = Time.time;

            if (Game.Instance.Rules.LocalPlayer == null)
                return;

            if (Game.Instance.Rules.LocalPlayer.State == EItemStates.Alive)
            {
                List<ItemView> arItems = new List<ItemView>();

                Collider[] arHits = Physics.OverlapSphere(m_owner.transform.position, 30);
                foreach (Collider hit in arHits)
                {
                    // Colliders without a Rigidbody are skipped; an item is found through the body
                    // its collider belongs to.
                    if (hit.attachedRigidbody == null)
                        continue;

                    ItemView iv = hit.attachedRigidbody.GetComponent<ItemView>();
                    if (iv != null)
                    {
                        if (iv.Item != m_owner.Item)
                            arItems.Add(iv);
                    }
                }

                foreach (ItemView iv in arItems)
                {
                    Vector3 vDir = (iv.transform.position - m_owner.View.m_weaponSlots[0].transform.position);
                    // Flattened, so the ray runs level at the slot's height while the request
                    // keeps the target's full position.
                    vDir.y = 0;

                    Debug.DrawLine(m_owner.View.m_weaponSlots[0].transform.position, vDir);

                    if(!Physics.Raycast(m_owner.View.m_weaponSlots[0].transform.position,
                        vDir.normalized, vDir.magnitude, 1 << LayerMask.NameToLayer("MapCell")))
                    {
                        Attack(iv.transform.position);
                        // Only the first unobstructed item in the hit order is requested per
                        // check.
                        break;
                    }
                }
            }
        }
    }
}
