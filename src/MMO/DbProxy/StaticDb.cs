/*
 * Slot and weapon type enums, plus the game's static tables. The tables load from static_db.json
 * on the first read of StaticDb.Instance, and that object is reused afterwards. System.Text.Json
 * fills the properties by matching JSON keys to property names, case-sensitive by default, so
 * weaponslots and bullet must match the file. Each table maps an integer key to a row class. A
 * nullable field stays null where the row omits it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace MMO.DbProxy.StaticData
{
    public enum EWeaponSlotType
    {
        /// <summary>
        /// Values start at 1, so an id of 0 in the data matches no member.
        /// </summary>
        OSNOVNOE_OR = 1,
        DOP_OR,
        MODUL,
    }
    //=====================================================
    public enum EWeaponType
    {
        Cannon = 1,
        Laser,
        Plasma,
        Gatling,
        Mine,
    }
    //=====================================================
    // Static data of the game, loaded once from static_db.json beside the assembly
    public class StaticDb
    {
        private static StaticDb s_instance;

        public static StaticDb Instance
        {
            get
            {
                // If the file is missing, File.ReadAllText throws and s_instance stays null, so
                // the next access tries again.
                if (s_instance == null)
                    s_instance = JsonSerializer.Deserialize<StaticDb>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "static_db.json")));
                return s_instance;
            }
        }
        //=====================================================
        public Dictionary<int, global::StaticData.weaponslot> weaponslots { get; set; }
        public Dictionary<int, global::StaticData.bullet> bullet { get; set; }
    }
}

namespace StaticData
{
    public class weaponslot
    {
        public List<weapon> weapon { get; set; }
    }
    //=====================================================
    public class weapon
    {
        public int? weapon_slot_type_id { get; set; }
        public int? weapon_type_id { get; set; }
        public float? shoot_delay { get; set; }
    }
    //=====================================================
    public class bullet
    {
        public float? speed { get; set; }
        public float? life_time { get; set; }
    }
}
