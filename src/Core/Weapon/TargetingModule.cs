/*
 * Base targeting behaviour that a weapon holds and drives. Init stores the weapon, and the other
 * members are hooks whose defaults mean no progress, no target and no permission to begin fire.
 */
using UnityEngine;
using Core.Rules;

namespace Core.Weapon
{
    //====================================================
    //  Наведение пушки на цель
    //====================================================
    public class TargetingModule : MonoBehaviour
    {
        protected WeaponController m_weapon;

        //=====================================================
        public virtual void Init(WeaponController weapon)
        {
            m_weapon = weapon;
        }
        //=====================================================
        public virtual void OnUpdate()
        {

        }
        //=====================================================
        public virtual float GetProgress()
        {
            return 0;
        }
        //=====================================================
        public virtual LevelObjects.ForeignPlayer GetTarget()
        {
            return null;
        }
        //=====================================================
        public virtual bool IsInTargeting()
        {
            return false;
        }
        //=====================================================
        public virtual bool IsCanBeginFire()
        {
            // Always false here; the tests expect a weapon holding this base module never to fire
            // or send anything.
            return false;
        }
    }
}
