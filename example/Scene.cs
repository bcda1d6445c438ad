/*
 * Builds in code the world that the example and the tests share: the Game, the effect and weapon
 * prefabs, three ships and a wall, and then runs fixed 0.1 s frames. Weapons are not placed here.
 * Each ship gets its item, its slots and a list of prefabs in matching order, and
 * ForeignPlayer.Start clones prefab i onto slot i on the first frame, so Run must come before
 * Mounted. Every node is created at its parent's origin, which fixes the geometry the expected
 * numbers rest on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Core;
using Core.Weapon;
using LevelObjects;
using MMO.Client.Unity;
using MMO.Client.Unity.Plugs;
using MMO.Client.Unity.Weapon;
using MMO.DbProxy.StaticData;
using Utils;

namespace Example
{
    // The scene that Unity would load: the game, the weapon prefabs under an inactive root, the enemy in the
    // line of the player's beam, the player's ship, an AI bot (out of range until moved in) and a MapCell wall
    public class Scene
    {
        /// <summary>
        /// Run rounds seconds to whole frames: 0.3 gives 3 frames, 4.3 gives 43, and anything under
        /// half a frame gives none.
        /// </summary>
        public const float FRAME = 0.1f;

        public ForeignPlayer m_enemy;
        public ForeignPlayer m_player;
        public ForeignPlayer m_bot;
        public Transform m_wall;

        //=====================================================
        public static Scene Build()
        {
            Engine.Reset();
            new GameObject().AddComponent<Game>();
            Transform prefabs = new GameObject().transform;
            // Components on an inactive root get no Start or Update, so the prefabs stay still.
            // Their clones, placed under active slots, are active.
            prefabs.gameObject.SetActive(false);

            WeaponViewEffect shot = Effect(prefabs);
            WeaponViewEffect beam = Effect(prefabs);
            // The beam effect adds to the shot effect a line, a bullet particle system and a
            // looping sound on an AudioSource; its m_particles[0] stays on the first child.
            beam.m_lines = new[] { Node(beam.transform).AddComponent<LineRenderer>() };
            beam.m_bullets = new[] { Node(beam.transform).AddComponent<ParticleSystem>() };
            beam.gameObject.AddComponent<AudioSource>();
            beam.m_sound = beam.gameObject.AddComponent<SoundLooper>();

            WeaponController cannon = Prefab(prefabs, EWeaponShootType.BULLET, EWeaponAnimationType.MOVE_BACK, shot);
            WeaponController ray = Prefab(prefabs, EWeaponShootType.LASER, EWeaponAnimationType.ROTATE, beam);
            WeaponController gatling = Prefab(prefabs, EWeaponShootType.BULLET, EWeaponAnimationType.SAW, shot);
            gatling.m_shootDelayEffectPref = Node(prefabs).AddComponent<ParticleSystem>();
            WeaponController guided = Prefab(prefabs, EWeaponShootType.LASER, EWeaponAnimationType.MOVE_BACK, beam);
            // The enemy is mounted with this prefab too, and the FireOnlyOnHit test expects its
            // effect only while the player is on its line.
            guided.m_activeOnlyInSuccessHit = true;
            guided.m_targetingPref = Node(prefabs).AddComponent<TargetingModule>();
            WeaponController module = Prefab(prefabs, EWeaponShootType.BULLET, EWeaponAnimationType.PARTICLES, shot);

            Scene scene = new Scene();
            // Enemy item 2, not mine, has one Plasma gun with id 2 on LEFT; its sphere is centred
            // 20 units down z from the player.
            scene.m_enemy = Ship(new Vector3(0, 0, -20), Item(2, false, Gun(2, EWeaponType.Plasma, 2)),
                new[] { ESlotType.LEFT }, guided);
            // Weapons, slots and prefabs pair by index: Cannon on LEFT, Plasma on RIGHT, Gatling
            // on TOP_LEFT, Plasma on TOP_RIGHT, Mine on MODULE. The gun ids (1, 2, 3, 5, 4) are
            // what the operations carry.
            scene.m_player = Ship(Vector3.zero, Item(1, true, Gun(1, EWeaponType.Cannon, 1), Gun(2, EWeaponType.Plasma, 2),
                Gun(3, EWeaponType.Gatling, 3), Gun(5, EWeaponType.Plasma, 2), Gun(4, EWeaponType.Mine, 4)),
                new[] { ESlotType.LEFT, ESlotType.RIGHT, ESlotType.TOP_LEFT, ESlotType.TOP_RIGHT, ESlotType.MODULE },
                cannon, ray, gatling, guided, module);
            // The bot has no weapons, so nothing is mounted on its slot; at x 200 it is out of the
            // AI's 30-unit reach until moved.
            scene.m_bot = Ship(new Vector3(200, 0, 0), Item(3, false), new[] { ESlotType.LEFT });
            // Start reads this flag on the first frame, not during AddComponent, so setting it
            // after Ship returns still creates the AI.
            scene.m_bot.m_aiDriven = true;

            // AiControl's ray tests only this layer; the weapons' mask (value 1, layer 0) leaves
            // it out.
            GameObject wall = new GameObject { layer = LayerMask.NameToLayer("MapCell") };
            scene.m_wall = wall.transform;
            wall.transform.localPosition = new Vector3(10, 0, -10);
            wall.AddComponent<SphereCollider>().radius = 2;
            return scene;
        }
        //=====================================================
        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / FRAME); i > 0; i--)
                Engine.Frame(FRAME);
        }
        //=====================================================
        public List<Operation> Sent { get { return Game.Instance.NetGame.m_sent; } }
        //=====================================================
        public WeaponController Mounted(ForeignPlayer ship, ESlotType type)
        {
            // Throws when the ship has no slot of that type or nothing is mounted on it, as on the
            // bot.
            return ship.View.m_weaponSlots.First(slot => slot.Type == type).GetComponentsInChildren<WeaponController>()[0];
        }
        //=====================================================
        private static GameObject Node(Transform parent)
        {
            GameObject node = new GameObject();
            // Keeping local coordinates places each node at its parent's origin; this is why a
            // slot's position equals its ship's.
            node.transform.SetParent(parent, false);
            return node;
        }
        //=====================================================
        private static WeaponViewEffect Effect(Transform prefabs)
        {
            WeaponViewEffect effect = Node(prefabs).AddComponent<WeaponViewEffect>();
            effect.m_particles = new[] { Node(effect.transform).AddComponent<ParticleSystem>() };
            effect.m_bullets = new ParticleSystem[0];
            effect.m_lines = new LineRenderer[0];
            return effect;
        }
        //=====================================================
        // The model: a reflect model holding the bullet spawn point and the animated element
        private static WeaponController Prefab(Transform prefabs, EWeaponShootType shootType, EWeaponAnimationType animation, WeaponViewEffect effect)
        {
            WeaponView view = Node(prefabs).AddComponent<WeaponView>();
            view.m_animType = animation;
            view.m_animationPower = 0.5f;
            view.m_animationTime = animation == EWeaponAnimationType.MOVE_BACK ? 0.2f : 90;
            view.m_reflectModel = Node(view.transform).transform;
            view.m_bulletSpawnPoint = Node(view.m_reflectModel).transform;
            // One unit forward of the reflect model. It gives (0,0,1) on the unmirrored module and
            // z -1 on the mirrored RIGHT.
            view.m_bulletSpawnPoint.localPosition = Vector3.forward;
            view.m_animationElement = Node(view.m_reflectModel).transform;
            // This child is what PARTICLES toggles and SAW turns.
            Node(view.m_animationElement).AddComponent<ParticleSystem>();

            WeaponController weapon = Node(prefabs).AddComponent<WeaponController>();
            weapon.m_shootType = shootType;
            weapon.m_viewPref = view;
            weapon.m_fireEffect = effect;
            weapon.m_mask.value = 1;
            return weapon;
        }
        //=====================================================
        // The item and its weapons as the server gives them
        private static Item Item(int id, bool isMine, params BaseWeapon[] weapons)
        {
            Item item = new Item { Id = id, IsMine = isMine };
            foreach (BaseWeapon weapon in weapons)
            {
                weapon.Owner = item;
                item.Weapons.Add(weapon);
            }
            return item;
        }
        //=====================================================
        private static BaseWeapon Gun(int weaponSlotId, EWeaponType type, int bulletId)
        {
            return new BaseWeapon { Id = weaponSlotId, WeaponTypeId = (int)type, BulletId = bulletId };
        }
        //=====================================================
        private static ForeignPlayer Ship(Vector3 position, Item item, ESlotType[] slots, params WeaponController[] weapons)
        {
            GameObject ship = new GameObject();
            ship.transform.localPosition = position;
            // The Rigidbody on the root makes the child collider report the ship as its
            // attachedRigidbody, which is where AiControl finds the ItemView.
            ship.AddComponent<Rigidbody>();
            Node(ship.transform).AddComponent<SphereCollider>().radius = 3;
            ItemView view = ship.AddComponent<ItemView>();
            view.Item = item;
            view.m_weaponPrefabs = weapons;
            view.m_weaponSlots = new WeaponSlot[slots.Length];
            for (int i = 0; i < slots.Length; i++)
            {
                view.m_weaponSlots[i] = Node(ship.transform).AddComponent<WeaponSlot>();
                view.m_weaponSlots[i].m_type = slots[i];
            }
            // Added last, so the ItemView fields are set before its Start reads them.
            return ship.AddComponent<ForeignPlayer>();
        }
    }
}
