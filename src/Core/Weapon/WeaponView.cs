/*
 * Plays the weapon model's recoil and spin animations as coroutines chosen by m_animType.
 * BeginFire starts a looping cycle and PlayFireAnimation starts a single one. EndFire stops every
 * running coroutine and snaps the model back to its slot origin. Init mirrors the reflect model
 * for right-side slots, and Start hides PARTICLES-type children until SetModuleActive turns them
 * on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Weapon
{
    // Класс отвечающий за визуальное обновление модели оружия.
    // Применяет определённые анимации для оружия а также проигрывает определённые анимации в момент полёта пули.
    public class WeaponView : MonoBehaviour {

        //Точка пуска боеприпаса, если null, то испускается лазер
        public Transform m_bulletSpawnPoint;

        /// <summary>
        /// m_animationPower is the recoil distance along local X for MOVE_BACK. m_animationTime is
        /// the half-cycle in seconds for MOVE_BACK, but a rotation speed in degrees per second for
        /// SAW and ROTATE.
        /// </summary>
        public EWeaponAnimationType m_animType;
        public float m_animationPower;
        public float m_animationTime;
        public Transform m_animationElement;
        public Transform m_reflectModel;
        private ParticleSystem[] m_arParticles;

        //==========================================================
        void Start()
        {
            if (m_animType == EWeaponAnimationType.PARTICLES)
            {
                // Particle children are collected only for the PARTICLES type; for other types
                // m_arParticles stays null, and SetModuleActive iterates it.
                m_arParticles = m_animationElement.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem ps in m_arParticles)
                {
                    ps.gameObject.SetActive(false);
                    ps.enableEmission = false;
                }
            }
        }
        //==========================================================
        public void Init(bool isRight)
        {
            if (m_reflectModel != null && isRight)
            {
                // Flips Z on the reflect model for right slots; other sides keep the prefab scale.
                m_reflectModel.localScale = new Vector3(1f, 1f, -1f);
            }
        }
        //==========================================================
        public void BeginFire()
        {
            StartCoroutine(AnimateFire(true));
        }
        //==========================================================
        public void EndFire()
        {
            // Stops the loops started by BeginFire, along with any single recoil still running.
            StopAllCoroutines();
            transform.localPosition = Vector3.zero;
        }
        //==========================================================
        public void PlayFireAnimation()
        {
            StartCoroutine(AnimateFire(false));
        }
        //===========================================================
        public void SetModuleActive(bool active)
        {
            if (active)
            {
                // Turning on re-enables the objects and their emission; turning off only stops
                // emission, so live particles finish and the objects stay active.
                foreach (ParticleSystem ps in m_arParticles)
                {
                    ps.gameObject.SetActive(true);
                    ps.enableEmission = true;
                }
            }
            else
            {
                foreach (ParticleSystem ps in m_arParticles)
                {
                    ps.enableEmission = false;
                }
            }
        }
        //==========================================================
        // Анимация отдачи пушки
        private IEnumerator AnimateFire(bool loop)
        {
            // Waits one frame before animating.
            yield return null;
    switch(m_animType)
            {
                case EWeaponAnimationType.MOVE_BACK:
                    {
                        //Move back
                        Vector3 offset = new Vector3(m_animationPower, 0, 0);

                        float startTime = Time.time;
                        while (true)
                        {
                            // PingPong rises from 0 to m_animationTime and falls back. With time
                            // 0.1 and power 0.3, the model reaches X 0.3 at 0.1 s and returns to 0
                            // at 0.2 s; a non-looping call ends after that one full cycle.
                            transform.localPosition = Vector3.Lerp(Vector3.zero, offset, Mathf.PingPong(Time.time - startTime, m_animationTime) / m_animationTime);
                            if (!loop && Time.time - startTime > m_animationTime * 2)
                            {
                                yield break;
                            }
                            yield return null;
                        }
                    }
                case EWeaponAnimationType.SAW:
                    {
                        Transform arrow = m_animationElement.GetChild(0);

                        while (true)
                        {
                            // SAW spins the first child of m_animationElement around Z with no
                            // end, whatever loop is, until EndFire stops it.
                            arrow.localRotation = Quaternion.Euler(0, 0, -Time.time * m_animationTime);
                            yield return null;
                        }
                    }
                case EWeaponAnimationType.ROTATE:
                    {
                        // ROTATE runs only in looping mode; a single PlayFireAnimation call ends
                        // at once.
                        while(loop)
                        {
                            m_animationElement.localRotation = Quaternion.Euler(Time.time * m_animationTime, 0, 0);
                            yield return null;
                        }
                        break;
                    }
            }
        }
    }
}
