using UnityEngine;
using Core.Weapon;
using MMO.Client.Unity;

namespace LevelObjects
{
    // The ship on the level: its item, its weapon slots and the weapon prefab for each slot
    public class ItemView : MonoBehaviour
    {
        public WeaponSlot[] m_weaponSlots;
        public WeaponController[] m_weaponPrefabs;

        //=====================================================
        public Item Item { get; set; }
    }
}
