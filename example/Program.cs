/*
 * Walks the example scene through a scripted session whose steps are numbered by the titles. Each
 * step calls a weapon the way input or a server event would, lets frames pass with Scene.Run, and
 * then prints a line. Say first prints the operations the client sent since the previous line, so
 * each operation appears just above the step that caused it. Main must begin with Build and a
 * short run, because the ships mount their weapons in Start on the first frames. All steps share
 * one scene, so each starts from whatever the step before left, such as the enemy's position or a
 * weapon's state.
 */
using System;
using System.Linq;
using UnityEngine;
using Core.Weapon;
using MMO.Common;
using MMO.Common.Operations;

namespace Example
{
    // The host's part: builds the scene, runs the frames and makes the calls that input and the server's
    // events would make; prints what the server got and what the weapons show
    public static class Program
    {
        private static Scene s_scene;
        /// <summary>
        /// Index into Sent of the first operation not yet printed; Say moves it to the end of the
        /// list.
        /// </summary>
        private static int s_printed;

        //=====================================================
        public static void Main()
        {
            s_scene = Scene.Build();
            // Two 0.1 s frames, so each ship's Start has mounted its weapons before Mounted looks
            // under the slots.
            Scene.Run(0.2f);
            WeaponController cannon = s_scene.Mounted(s_scene.m_player, ESlotType.LEFT);
            WeaponController beam = s_scene.Mounted(s_scene.m_player, ESlotType.RIGHT);
            WeaponController gatling = s_scene.Mounted(s_scene.m_player, ESlotType.TOP_LEFT);
            WeaponController guided = s_scene.Mounted(s_scene.m_player, ESlotType.TOP_RIGHT);
            WeaponController module = s_scene.Mounted(s_scene.m_player, ESlotType.MODULE);
            // The enemy's only weapon is cloned from the same guided prefab as the player's
            // TOP_RIGHT, yet the tests expect no targeting module under it.
            WeaponController enemyGun = s_scene.Mounted(s_scene.m_enemy, ESlotType.LEFT);

            Title("1 Mounting, 10 slot kinds, 11 targeting module only on own weapons");
            foreach (WeaponController w in new[] { cannon, beam, gatling, guided, module, enemyGun })
            {
                // Mirrored reads a negative z scale on the reflect model, which the tests expect
                // to be -1 on RIGHT and 1 on LEFT; the spawn point, one unit forward of that
                // model, therefore lands at z -1 on RIGHT.
                Say((w == enemyGun ? "enemy " : "player ") + w.Slot.Type + ": " + w.WeaponType + " on " + w.SlotType
                    + ", slot kind " + WeaponSlot.GetWeaponSlotType(w.Slot.Type) + ", model under the slot " + (w.View.transform.parent == w.Slot.transform)
                    + ", mirrored " + (w.View.m_reflectModel.localScale.z < 0) + ", spawn point " + w.BulletSpawnPoint.position
                    + ", targeting modules " + w.GetComponentsInChildren<TargetingModule>().Length);
            }
            // MINA is on no ship here, so only its slot kind is printed; the SlotKinds test
            // expects the same kind as the main guns.
            Say("MINA: slot kind " + WeaponSlot.GetWeaponSlotType(ESlotType.MINA));

            Title("2 Main-gun fire (LEFT)");
            cannon.Attack();
            Say("Attack: in fire " + cannon.IsInFire);
            Scene.Run(0.3f);
            // Refused because less than half a second has passed since the start of fire; the
            // tests show that EndFire(true), the server's path, ends fire at once.
            cannon.EndFire();
            Say("EndFire 0.3 s after the start of fire is refused: in fire " + cannon.IsInFire);
            // TOP_LEFT is an additional weapon and takes AltAttack, so this call is refused and
            // sends nothing.
            gatling.Attack();
            Say("Attack on an additional weapon is refused: in fire " + gatling.IsInFire);
            Scene.Run(0.3f);
            cannon.EndFire();
            Say("EndFire 0.6 s after the start: in fire " + cannon.IsInFire);

            Title("3 Additional and module fire, 6 server weapon state");
            // The gatling first waits its record's shoot_delay with the spin-up particles on; the
            // tests expect nothing sent 0.5 s in and shots by 1.2 s.
            gatling.AltAttack();
            Scene.Run(0.5f);
            Say("TOP_LEFT AltAttack, shoot delay " + gatling.WeaponRecord.shoot_delay + " s, 0.5 s later: in fire " + gatling.IsInFire
                + ", spin-up particles " + Particles(gatling.BulletSpawnPoint));
            Scene.Run(0.8f);
            Say("1.3 s later: spin-up particles " + Particles(gatling.BulletSpawnPoint));
            // On the player's own weapon, the tests show Cooldown from the server ending fire and
            // sending a Cl2Sv_ChangeWeaponState Off.
            gatling.BaseWeapon.State = EWeaponState.Cooldown;
            Say("server sets TOP_LEFT Cooldown: in fire " + gatling.IsInFire + ", spin-up particles " + Particles(gatling.BulletSpawnPoint));
            // Off gets no line of its own, so anything it sends is listed under the module's line.
            gatling.BaseWeapon.State = EWeaponState.Off;
            // The test expects the module out of fire right after this call, with a single
            // Cl2Sv_Attack carrying weapon id 4, the Mine gun's id.
            module.ModuleAttack();
            Say("MODULE ModuleAttack, shoot delay " + module.WeaponRecord.shoot_delay + " s: in fire " + module.IsInFire);
            // The enemy's item is not IsMine, so Begin puts the weapon in fire locally and the
            // ServerWeaponState test expects nothing sent.
            enemyGun.BaseWeapon.State = EWeaponState.Begin;
            Say("server sets the enemy's weapon Begin: in fire " + enemyGun.IsInFire + ", nothing sent for a remote weapon");

            Title("4 Beam (RIGHT), 5 fire only on a hit (the enemy's weapon), 8 ROTATE barrel");
            beam.Attack();
            Scene.Run(0.5f);
            // The effect is kept so its width can be read again after EndFire.
            WeaponViewEffect effect = Firing(beam);
            // Length 16 is the distance from the spawn point at z -1 to the near side of the
            // enemy's radius 3 sphere, which is centred at z -20 and so starts at z -17.
            Say("RIGHT Attack, 0.5 s later: beam length " + Length(beam) + ", width " + Math.Round(effect.m_lines[0].widthMultiplier, 2)
                + ", barrel turned to " + beam.View.m_animationElement.localRotation + "; enemy's beam length " + Length(enemyGun));
            // At x 30 the enemy's sphere is off both beams' lines along z. The player's beam runs
            // to its full 50, and the enemy's weapon, which fires only on a hit, stops its effect.
            s_scene.m_enemy.transform.localPosition = new Vector3(30, 0, -20);
            Scene.Run(0.3f);
            // Firing is tested for null here, because Length would throw once the enemy's effect
            // is no longer in fire.
            Say("the enemy moves out of the line: beam length " + Length(beam) + "; enemy's beam firing " + (Firing(enemyGun) != null));
            beam.EndFire();
            Scene.Run(0.1f);
            Say("EndFire, 0.1 s later: in fire " + beam.IsInFire + ", beam width " + Math.Round(effect.m_lines[0].widthMultiplier, 2)
                + ", particles " + Particles(effect.m_particles[0].transform) + ", sound playing " + effect.GetComponent<AudioSource>().isPlaying);
            enemyGun.BaseWeapon.State = EWeaponState.Off;
            Say("server sets the enemy's weapon Off: in fire " + enemyGun.IsInFire);

            Title("7 Bullet cast visuals (LEFT), 8 MOVE_BACK, SAW and PARTICLES");
            // The test expects two casts in one frame to leave a single shot effect under the
            // spawn point.
            cannon.OnCastBullet();
            cannon.OnCastBullet();
            Say("OnCastBullet twice in a frame: shot effects at the spawn point " + Effects(cannon));
            // MOVE_BACK uses an animation time of 0.2 s and a power of 0.5; the test only expects
            // x to have left 0 after 0.2 s.
            for (int i = 0; i < 3; i++)
            {
                Scene.Run(0.1f);
                Say("recoil: model at " + cannon.View.transform.localPosition);
            }
            cannon.OnCastBullet();
            Say("OnCastBullet 0.3 s later: shot effects " + Effects(cannon));
            // Times count from the first cast: 0.3 s in the loop plus 4.3 s gives 4.6 s. The run
            // after it makes 4.6 s since the third cast.
            Scene.Run(4.3f);
            Say("4.6 s after the first: shot effects " + Effects(cannon));
            Scene.Run(0.3f);
            Say("4.6 s after the last: shot effects " + Effects(cannon));
            // SAW turns the first child of the animation element, which is the particle node the
            // prefab puts there.
            gatling.OnCastBullet();
            Scene.Run(0.2f);
            Say("TOP_LEFT OnCastBullet, 0.2 s later: saw arrow turned to " + gatling.View.m_animationElement.GetChild(0).localRotation);
            // PARTICLES shows and hides this same node, which starts inactive.
            Transform moduleParticles = module.View.m_animationElement.GetChild(0);
            Say("MODULE particles at start: shown " + moduleParticles.gameObject.activeSelf);
            module.View.SetModuleActive(true);
            Say("SetModuleActive(true): shown " + moduleParticles.gameObject.activeSelf + ", particles " + Particles(moduleParticles));
            module.View.SetModuleActive(false);
            Say("SetModuleActive(false): particles " + Particles(moduleParticles));

            Title("9 Death, 11 targeting module (TOP_RIGHT)");
            cannon.Attack();
            Scene.Run(0.6f);
            // The Death test expects death in fire to end fire and to send Off for weapon 1.
            cannon.OnDeath();
            Say("LEFT Attack, OnDeath 0.6 s later: in fire " + cannon.IsInFire);
            // TOP_RIGHT holds the base TargetingModule, whose IsCanBeginFire always returns false.
            guided.AltAttack();
            Scene.Run(0.3f);
            Say("TOP_RIGHT AltAttack: the module allows no fire, in fire " + guided.IsInFire);

            Title("12 AI control (the bot, item 3)");
            // From the bot at (20,0,0), the ray to the enemy at (0,0,-20) passes the wall's centre
            // at (10,0,-10). The ray to the player along z 0 stays 10 units clear of it.
            s_scene.m_enemy.transform.localPosition = new Vector3(0, 0, -20);
            s_scene.m_bot.transform.localPosition = new Vector3(20, 0, 0);
            Scene.Run(1.2f);
            Say("the enemy is back, the bot moves in, 1.2 s: the enemy is behind the MapCell wall, the player is not");
            // This Item is also Rules.LocalPlayer, set in ForeignPlayer.Start because it IsMine,
            // so AiControl's next 0.4 s check sees the player dead.
            s_scene.m_player.Item.State = EItemStates.Dead;
            Scene.Run(1.2f);
            Say("the local player is dead, 1.2 s: no attack asked");
        }
        //=====================================================
        private static void Title(string title)
        {
            Console.WriteLine("\n== " + title);
        }
        //=====================================================
        // The operations the server got since the last line, repeats counted, then the line
        private static void Say(string line)
        {
            // Runs of equal operations, compared by ToString, are printed once: six identical
            // attacks print as one line with x6. Equal operations separated by another one print
            // apart.
            for (int i = s_printed; i < s_scene.Sent.Count; )
            {
                string op = s_scene.Sent[i].ToString();
                int run = 1;
                while (i + run < s_scene.Sent.Count && s_scene.Sent[i + run].ToString() == op)
                    run++;
                Console.WriteLine("   server got " + op + (run > 1 ? " x" + run : ""));
                i += run;
            }
            s_printed = s_scene.Sent.Count;
            Console.WriteLine(line);
        }
        //=====================================================
        private static string Particles(Transform node)
        {
            ParticleSystem[] systems = node.GetComponentsInChildren<ParticleSystem>();
            // Lists each particle system under the node in hierarchy order, "none" when there are
            // none.
            return systems.Length == 0 ? "none" : string.Join(",", systems.Select(ps => ps.isEmitting ? "on" : "off"));
        }
        //=====================================================
        private static int Effects(WeaponController weapon)
        {
            return weapon.BulletSpawnPoint.GetComponentsInChildren<WeaponViewEffect>().Length;
        }
        //=====================================================
        private static WeaponViewEffect Firing(WeaponController weapon)
        {
            // Returns null when no effect under the spawn point is in fire.
            return weapon.BulletSpawnPoint.GetComponentsInChildren<WeaponViewEffect>().FirstOrDefault(e => e.InFire);
        }
        //=====================================================
        private static float Length(WeaponController weapon)
        {
            // Rounds the far end's z to two places; throws when Firing returns null.
            return (float)Math.Round(Firing(weapon).m_lines[0].GetPosition(1).z, 2);
        }
    }
}
