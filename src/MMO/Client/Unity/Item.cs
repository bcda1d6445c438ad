using System.Collections.Generic;
using MMO.Client.Unity.Weapon;
using MMO.Common;

namespace MMO.Client.Unity
{
    // An item of the battle as the server gives it: a ship and its weapons
    public class Item
    {
        public Item()
        {
            Weapons = new List<BaseWeapon>();
        }
        public int Id { get; set; }
        public bool IsMine { get; set; }
        public EItemStates State { get; set; }
        public List<BaseWeapon> Weapons { get; private set; }
    }
}
