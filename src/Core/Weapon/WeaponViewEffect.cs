/*
 * Controls one fire effect instance built from particle systems, bullet particles, a sound looper
 * and line renderers. WeaponController sets MaxDist every frame to fit the bullets and beam lines
 * to the current range. BeginFire widens the lines in once. EndFire stops emission and sound and
 * shrinks or fades the lines, and the caller destroys the object after the returned delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MMO.Common.Operations;
using Utils;

namespace Core.Weapon
{
    // Logic for continious attack effect, class using few effect object 

    // System of effects:
    // * Types of effect shout: particle, mesh, laser
    // * Types of bullet effects: fire, z - bullets, flash light bullets
    // * LaserBeam effect: line, zen light, central laser, central light

    // Scrpit control type of effect shoot and hit location
    public class WeaponViewEffect : MonoBehaviour
    {
        public ParticleSystem[] m_particles;
        public SoundLooper m_sound;
        public ParticleSystem[] m_bullets;
        public LineRenderer[] m_lines;
        public bool m_linesFadeAnim;

        public bool m_localSpace = true;
        public bool m_linesStartAnim = true;
        public float m_linesEndAnimTime = 0.2f;

        //========================================================
        public bool InFire { get; private set; }
        //=====================================================
        public float MaxDist
        {
            // Bullet particles get a lifetime that makes them travel exactly value units: the
            // distance divided by start speed, or by the velocity-over-lifetime magnitude when
            // start speed is not positive. For example, value 30 with start speed 60 gives 0.5
            // seconds.
            set
            {
                foreach (ParticleSystem part in m_bullets)
                {
                    var m = part.main;

                    if(part.main.startSpeed.constant > 0)
                    {
                        m.startLifetimeMultiplier  = value / part.main.startSpeed.constant;
                    } else
                    {
                        ParticleSystem.VelocityOverLifetimeModule vel = part.velocityOverLifetime;
                        Vector3 spd = 
                            new Vector3(vel.x.constant, vel.y.constant, vel.z.constant);
                        m.startLifetimeMultiplier = value / spd.magnitude;
                    }
                }

                // Moves each line's end point, and every child of each line, to value along local
                // Z.
                Vector3 newPos = new Vector3(0, 0, value);
                foreach (LineRenderer lin in m_lines)
                {
                    lin.SetPosition(1, newPos);

                    for (int i = 0; i < lin.transform.childCount; i++)
                    {
                        lin.transform.GetChild(i).localPosition = newPos;
                    }
                }
            }
        }
        //=====================================================
        public void BeginFire()
        {
            InFire = true;

            // Lines whose start animation is turned off keep their current width.
            if (m_linesStartAnim)
            {
                foreach(LineRenderer line in m_lines)
                    StartCoroutine(AnimateLaserStart(line));
            }
        }
        //=====================================================
        public float EndFire()
        {
            InFire = false;
            float mainTime = 0;
            foreach (ParticleSystem part in m_particles)
            {
                if (mainTime < part.main.duration)
                    mainTime = part.main.duration;

                // StopEmitting lets live particles finish instead of clearing them at once.
                part.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            }

            if (m_sound != null)
                m_sound.Stop();

            foreach (LineRenderer line in m_lines)
                StartCoroutine(AnimateLaserEnd(line));

            // The returned delay is always 2 seconds, and WeaponController waits that long before
            // destroying this object.
            return 2f;
        }
        //=====================================================
        private IEnumerator AnimateLaserStart(LineRenderer laser)
        {
            //Визуализируем выстрел

            float timeStart = Time.time;

            while (true)
            {
                // Width ramps linearly from 0 to 3 over 0.2 seconds, so it is 1.5 at 0.1 s; the
                // last frame past 0.2 s can land slightly above 3.
                laser.widthMultiplier = (Time.time - timeStart) / 0.2f * 3;

                if (Time.time - timeStart > 0.2f)
                {
                    break;
                }
                yield return null;
            }

            // Once the ramp ends, the line's start point is snapped to its origin.
            laser.SetPosition(0, Vector3.zero);
        }
        //=====================================================
        private IEnumerator AnimateLaserEnd(LineRenderer laser)
        {
            float timeStart = Time.time;

            yield return null;
            // From one frame after the end begins, either the width or the material's _Alpha
            // property falls from 1 to 0 over m_linesEndAnimTime, chosen by m_linesFadeAnim; with
            // the default 0.2 s, it is half at 0.1 s.
            int ID = Shader.PropertyToID("_Alpha");
            // Сужаем визуализация луча
            while (true)
            {
                float timedif = Time.time - timeStart; 
                
                if (timedif > 0 && !m_linesFadeAnim)
                {
                    laser.widthMultiplier = 1f - timedif / m_linesEndAnimTime;
                } else if(timedif > 0 && m_linesFadeAnim)
                {
                    laser.material.SetFloat(ID, 1f - timedif / m_linesEndAnimTime);
                }

                if (Time.time - timeStart > m_linesEndAnimTime)
                {
                    break;
                }
                yield return null;
            }

            // Collapses the line to zero length and puts _Alpha back to 1 on its material.
            laser.SetPosition(1, Vector3.zero);
            laser.material.SetFloat(ID, 1);
        }
    }
}
