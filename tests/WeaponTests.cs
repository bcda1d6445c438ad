/*
 * Checks the weapon and AI behaviour that Program prints, each test on a freshly built scene that
 * has already run 0.2 s. The helpers read the live scene: Sent filters operations by code in
 * ToString form, and Effects lists the effects under a spawn point. The expected numbers follow
 * from Scene's positions and its fixed 0.1 s frame.
 */
using System.Linq;
using Xunit;
using UnityEngine;
using Core.Weapon;
using MMO.Common;
using MMO.Common.Operations;
using MMO.DbProxy.StaticData;
using Example;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // The example's scene, its ships' Start having mounted the weapons
    public class WeaponTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own scene.
        /// </summary>
        private Scene m_scene = Start(null);

        private static Scene Start(EWeaponType? leftGun)
        {
            Scene scene = Scene.Build();
            // Set before the frames run, so Start mounts the LEFT weapon with this type.
            if (leftGun != null)
                scene.m_player.Item.Weapons[0].WeaponTypeId = (int)leftGun;
            Scene.Run(0.2f);
            return scene;
        }
        private WeaponController Player(ESlotType slot) { return m_scene.Mounted(m_scene.m_player, slot); }
        private WeaponController Enemy { get { return m_scene.Mounted(m_scene.m_enemy, ESlotType.LEFT); } }
        private string[] Sent(string code) { return m_scene.Sent.Where(op => op.Code == code).Select(op => op.ToString()).ToArray(); }
        private static WeaponViewEffect[] Effects(WeaponController weapon) { return weapon.BulletSpawnPoint.GetComponentsInChildren<WeaponViewEffect>(); }

        [Fact]
        public void Mounting()
        {
            WeaponController left = Player(ESlotType.LEFT), right = Player(ESlotType.RIGHT);
            Assert.Same(left.Slot.transform, left.View.transform.parent);
            Assert.Equal(1, left.View.m_reflectModel.localScale.z);
            Assert.Equal(-1, right.View.m_reflectModel.localScale.z);
            Assert.Same(right.View.m_reflectModel, right.BulletSpawnPoint.parent);
            Assert.Equal(EWeaponType.Plasma, right.WeaponType);
        }
        [Fact]
        public void MainGunFire()
        {
            WeaponController cannon = Player(ESlotType.LEFT);
            cannon.Attack();
            Scene.Run(0.6f);
            cannon.EndFire();
            Assert.False(cannon.IsInFire);
            // Item 1, weapon 1: only two state changes, however many shots are sent in between.
            Assert.Equal(new[] { "Cl2Sv_ChangeWeaponState(1, 1, Begin)", "Cl2Sv_ChangeWeaponState(1, 1, Off)" }, Sent("Cl2Sv_ChangeWeaponState"));
            // Six attacks in six 0.1 s frames.
            Assert.Equal(6, Sent("Cl2Sv_Attack").Length);
        }
        [Fact]
        public void AdditionalAndModuleFire()
        {
            WeaponController gatling = Player(ESlotType.TOP_LEFT), module = Player(ESlotType.MODULE);
            gatling.AltAttack();
            Scene.Run(0.5f);
            Assert.True(gatling.IsInFire);
            // No shot has been cast yet, so the spin-up system is the only particle system under
            // the spawn point.
            Assert.True(gatling.BulletSpawnPoint.GetComponentsInChildren<ParticleSystem>().Single().isEmitting);
            Assert.Empty(Sent("Cl2Sv_Attack"));
            Scene.Run(0.7f);
            int shots = Sent("Cl2Sv_Attack").Length;
            Assert.True(shots > 0);
            module.ModuleAttack();
            Assert.False(module.IsInFire);
            // Indexed at shots, so this is the first attack after the gatling's. It carries the
            // Mine gun's id 4 and the direction (0,0,1) of the unmirrored spawn point.
            Assert.Equal("Cl2Sv_Attack(4, (0.00, 0.00, 1.00), (0.00, 0.00, 1.00), 10, True, -1)", Sent("Cl2Sv_Attack")[shots]);
        }
        [Fact]
        public void BeamWeapon()
        {
            WeaponController beam = Player(ESlotType.RIGHT);
            beam.Attack();
            for (int frame = 0; frame < 5; frame++)
            {
                Scene.Run(0.1f);
                // 16 runs from the spawn point at z -1 to z -17, the near side of the enemy's
                // sphere, and the test expects it from the first frame on.
                Assert.Equal(16, Effects(beam).Single().m_lines[0].GetPosition(1).z, 2);
            }
            WeaponViewEffect effect = Effects(beam).Single();
            Assert.Equal(4.5, effect.m_lines[0].widthMultiplier, 2);
            // Ends in 2, the enemy's item id, while the beam hits it; BeamReachesItsRange expects
            // -1 when nothing is hit.
            Assert.EndsWith(", 2)", Sent("Cl2Sv_Attack").Last());
            beam.EndFire();
            Scene.Run(0.1f);
            Assert.Equal(0.5, effect.m_lines[0].widthMultiplier, 2);
            Assert.False(effect.m_particles[0].isEmitting);
            Assert.False(effect.GetComponent<AudioSource>().isPlaying);
        }
        [Fact]
        public void FireOnlyOnHit()
        {
            Enemy.BaseWeapon.State = EWeaponState.Begin;
            // No effect right after Begin; it appears over the next frames while the player's
            // sphere lies on the enemy's line.
            Assert.Empty(Effects(Enemy));
            Scene.Run(0.2f);
            Assert.True(Effects(Enemy).Single().InFire);
            m_scene.m_enemy.transform.localPosition = new Vector3(30, 0, -20);
            Scene.Run(0.1f);
            Assert.False(Effects(Enemy).Single().InFire);
        }
        [Fact]
        public void ServerWeaponState()
        {
            Enemy.BaseWeapon.State = EWeaponState.Begin;
            Assert.True(Enemy.IsInFire);
            Enemy.BaseWeapon.State = EWeaponState.Off;
            Assert.False(Enemy.IsInFire);
            // The enemy is not IsMine, so its state changes send nothing.
            Assert.Empty(m_scene.Sent);
            WeaponController cannon = Player(ESlotType.LEFT);
            cannon.BaseWeapon.State = EWeaponState.Begin;
            cannon.BaseWeapon.State = EWeaponState.Cooldown;
            Assert.False(cannon.IsInFire);
            // For an own weapon, Begin and then Cooldown from the server send Begin and then Off.
            Assert.Equal(new[] { "Cl2Sv_ChangeWeaponState(1, 1, Begin)", "Cl2Sv_ChangeWeaponState(1, 1, Off)" }, Sent("Cl2Sv_ChangeWeaponState"));
        }
        [Fact]
        public void BulletCastVisuals()
        {
            WeaponController cannon = Player(ESlotType.LEFT);
            cannon.OnCastBullet();
            cannon.OnCastBullet();
            Assert.Single(Effects(cannon));
            Scene.Run(0.2f);
            Assert.NotEqual(0, cannon.View.transform.localPosition.x);
            cannon.OnCastBullet();
            // The third cast comes 0.2 s later and adds a second effect; 4.4 s after that, only
            // one is left.
            Assert.Equal(2, Effects(cannon).Length);
            Scene.Run(4.4f);
            Assert.Single(Effects(cannon));
        }
        [Fact]
        public void ModelAnimations()
        {
            WeaponController beam = Player(ESlotType.RIGHT), gatling = Player(ESlotType.TOP_LEFT), module = Player(ESlotType.MODULE);
            // GetChild(0) is the particle node Prefab puts under every animation element.
            Transform particles = module.View.m_animationElement.GetChild(0), barrel = beam.View.m_animationElement, arrow = gatling.View.m_animationElement.GetChild(0);
            Assert.False(particles.gameObject.activeSelf);
            module.View.SetModuleActive(true);
            Assert.True(particles.gameObject.activeSelf && particles.GetComponent<ParticleSystem>().isEmitting);
            module.View.SetModuleActive(false);
            Assert.False(particles.GetComponent<ParticleSystem>().isEmitting);
            beam.Attack();
            gatling.OnCastBullet();
            Quaternion barrelAt = barrel.localRotation, arrowAt = arrow.localRotation;
            Scene.Run(0.2f);
            Assert.NotEqual(barrelAt, barrel.localRotation);
            Assert.NotEqual(arrowAt, arrow.localRotation);
        }
        [Fact]
        public void Death()
        {
            WeaponController cannon = Player(ESlotType.LEFT);
            cannon.Attack();
            Scene.Run(0.6f);
            cannon.OnDeath();
            Assert.False(cannon.IsInFire);
            Assert.Equal("Cl2Sv_ChangeWeaponState(1, 1, Off)", Sent("Cl2Sv_ChangeWeaponState").Last());
        }
        [Theory]
        [InlineData(ESlotType.LEFT, EWeaponSlotType.OSNOVNOE_OR), InlineData(ESlotType.RIGHT, EWeaponSlotType.OSNOVNOE_OR)]
        [InlineData(ESlotType.TOP_LEFT, EWeaponSlotType.DOP_OR), InlineData(ESlotType.TOP_RIGHT, EWeaponSlotType.DOP_OR)]
        [InlineData(ESlotType.MODULE, EWeaponSlotType.MODUL), InlineData(ESlotType.MINA, EWeaponSlotType.OSNOVNOE_OR)]
        public void SlotKinds(ESlotType slot, EWeaponSlotType kind)
        {
            Assert.Equal(kind, WeaponSlot.GetWeaponSlotType(slot));
        }
        [Fact]
        public void TargetingModule()
        {
            WeaponController guided = Player(ESlotType.TOP_RIGHT);
            Assert.Single(guided.GetComponentsInChildren<TargetingModule>());
            Assert.Empty(Enemy.GetComponentsInChildren<TargetingModule>());
            Assert.False(guided.IsCanFire());
            guided.AltAttack();
            Scene.Run(0.2f);
            Assert.Empty(m_scene.Sent);
        }
        // The enemy comes first but is behind the MapCell wall, also with the sea lifted off height zero; a request every 0.4 s
        [Fact]
        public void AiControl()
        {
            m_scene.m_bot.transform.localPosition = new Vector3(20, 0, 0);
            Scene.Run(1.2f);
            // From (20,0,0) the enemy is 28.3 units away, inside the 30-unit reach, but the ray to
            // it passes the wall's centre. The ray to the player runs along z 0, so the player is
            // the target. Three checks fit in 1.2 s, and the null last argument prints as nothing.
            Assert.Equal(Enumerable.Repeat("Cl2Sv_AiRequest(3, AttackPlayer, (20.00, 0.00, 0.00), (0.00, 0.00, 0.00), )", 3), Sent("Cl2Sv_AiRequest"));
            foreach (Transform node in new[] { m_scene.m_player.transform, m_scene.m_enemy.transform, m_scene.m_bot.transform, m_scene.m_wall })
                node.localPosition += new Vector3(0, 6, 0);
            Scene.Run(0.4f);
            Assert.Equal("Cl2Sv_AiRequest(3, AttackPlayer, (20.00, 6.00, 0.00), (0.00, 6.00, 0.00), )", Sent("Cl2Sv_AiRequest").Last());
        }
        [Fact]
        public void EndFireWithinHalfSecondIsRefusedUnlessFromServer()
        {
            WeaponController cannon = Player(ESlotType.LEFT);
            cannon.Attack();
            Scene.Run(0.3f);
            cannon.EndFire();
            // EndFire(true), the server's path, ends fire despite the half-second rule.
            Assert.True(cannon.IsInFire);
            cannon.EndFire(true);
            Assert.False(cannon.IsInFire);
        }
        [Fact]
        public void WeaponsThatMayNotFireStaySilent()
        {
            WeaponController cannon = Player(ESlotType.LEFT), beam = Player(ESlotType.RIGHT), gatling = Player(ESlotType.TOP_LEFT);
            // Refused in turn: AltAttack and ModuleAttack on a main gun, Attack on an additional
            // weapon, AltAttack on the module, Attack in Cooldown, and Attack when IsEnable is
            // false.
            cannon.AltAttack();
            cannon.ModuleAttack();
            gatling.Attack();
            Player(ESlotType.MODULE).AltAttack();
            beam.BaseWeapon.State = EWeaponState.Cooldown;
            beam.Attack();
            cannon.IsEnable = false;
            cannon.Attack();
            Assert.Empty(m_scene.Sent);
            // Builds a new scene with a Laser type on LEFT's bullet prefab, which is also expected
            // to send nothing.
            m_scene = Start(EWeaponType.Laser);
            Player(ESlotType.LEFT).Attack();
            Scene.Run(0.2f);
            Assert.Empty(m_scene.Sent);
        }
        [Fact]
        public void BeamReachesItsRangeWhenNothingIsHit()
        {
            m_scene.m_enemy.transform.localPosition = new Vector3(30, 0, -20);
            WeaponController beam = Player(ESlotType.RIGHT);
            beam.Attack();
            Scene.Run(0.5f);
            Assert.Equal(50, Effects(beam).Single().m_lines[0].GetPosition(1).z, 2);
            Assert.EndsWith(", -1)", Sent("Cl2Sv_Attack").Last());
        }
        [Fact]
        public void AiAsksNothingOutOfRangeOrWhenTheLocalPlayerIsDead()
        {
            // At x 40 the player's sphere is 37 units away and the enemy's 44.7, both beyond the
            // 30-unit reach.
            m_scene.m_bot.transform.localPosition = new Vector3(40, 0, 0);
            Scene.Run(1);
            m_scene.m_bot.transform.localPosition = new Vector3(20, 0, 0);
            // Back in reach, but the local player is dead, so no check asks for anything.
            m_scene.m_player.Item.State = EItemStates.Dead;
            Scene.Run(1);
            Assert.Empty(m_scene.Sent);
        }
    }
}
