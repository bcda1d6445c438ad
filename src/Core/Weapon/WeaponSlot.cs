/*
 * Declares the ship mount positions and maps them to static-data weapon slot categories.
 * GetWeaponSlotType maps LEFT and RIGHT to OSNOVNOE_OR, TOP_LEFT and TOP_RIGHT to DOP_OR, and
 * MODULE to MODUL; every other position falls back to OSNOVNOE_OR.
 */
using UnityEngine;

namespace Core.Weapon
{
    public enum ESlotType
    {
        /// <summary>
        /// Numbering starts at 1 and the rest follow in order, so RIGHT is 2 and WEAPON_TORPEDO is
        /// 13; WeaponController casts Type to a byte when it reports state to the server.
        /// </summary>
        LEFT = 1,
        RIGHT,
        TOP_LEFT,
        TOP_RIGHT,
        BOTTOM_LEFT,
        BOTTOM_RIGHT,
        DROP_BOMB,
        HP_REPAIR,
        MINA,
        MODULE,
        WEAPON_ENCOUNTER,
        WEAPON_PRESS,
        WEAPON_TORPEDO,
    }
    //=======================================================================
    public class WeaponSlot : MonoBehaviour {

        public ESlotType m_type;
        //================================================================================
        public ESlotType Type
        {
            get { return m_type; }
        }
        //================================================================================
        public static MMO.DbProxy.StaticData.EWeaponSlotType GetWeaponSlotType(ESlotType type)
        {
            switch (type)
            {
                case ESlotType.LEFT:
                case ESlotType.RIGHT:
                    {
                        return MMO.DbProxy.StaticData.EWeaponSlotType.OSNOVNOE_OR;
                    }
                case ESlotType.TOP_LEFT:
                case ESlotType.TOP_RIGHT:
                    {
                        return MMO.DbProxy.StaticData.EWeaponSlotType.DOP_OR;
                    }
                case ESlotType.MODULE:
                    {
                        return MMO.DbProxy.StaticData.EWeaponSlotType.MODUL;
                    }
                default:
                    {
                        return MMO.DbProxy.StaticData.EWeaponSlotType.OSNOVNOE_OR;
                    }
            }
        }
    }
}
