/*
 * Sets each ship up on its first frame. Start registers an own item as the local player, clones
 * each of the item's weapons onto the slot and prefab of the same index, and creates the AI when
 * m_aiDriven is set. Update then drives that AI every frame.
 */
using UnityEngine;
using Core;
using Core.Weapon;
using MMO.Client.Unity;

namespace LevelObjects
{
    // A ship in the battle: mounts the weapons of its item, the bot's is driven by the AI
    public class ForeignPlayer : MonoBehaviour
    {
        public bool m_aiDriven;

        private AiControl m_ai;

        //=====================================================
        public ItemView View { get { return GetComponent<ItemView>(); } }
        //=====================================================
        public Item Item { get { return View.Item; } }
        //=====================================================
        void Start()
        {
            if (Item.IsMine)
                Game.Instance.Rules.LocalPlayer = Item;

            // The weapon i of the item goes on the slot i, cloned from the slot's prefab
            for (int i = 0; i < Item.Weapons.Count; i++)
            {
                // Slots and prefabs must be at least as many as the item's weapons; a ship with no
                // weapons, like the bot, gets nothing mounted.
                WeaponSlot slot = View.m_weaponSlots[i];
                WeaponController weapon = Instantiate(View.m_weaponPrefabs[i], slot.transform);
                weapon.Init(Item.Weapons[i], slot);
            }

            if (m_aiDriven)
                m_ai = new AiControl(this);
        }
        //=====================================================
        void Update()
        {
            if (m_ai != null)
                m_ai.OnUpdate(Time.deltaTime);
        }
    }
}
