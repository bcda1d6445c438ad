/*
 * Drives the visuals and network reporting for one mounted weapon. Init binds it to a BaseWeapon
 * and a WeaponSlot, reads the static weapon and bullet records, and spawns the WeaponView model
 * into the slot. For the local player's weapons only, Init also creates a targeting module.
 * Attack, AltAttack and ModuleAttack check the slot type and targeting, then either start
 * continuous fire through BeginFire or send one shot at once. While m_inFire is set, Update waits
 * out the shoot delay, can require a raycast hit, keeps the fire effect alive and sends attack
 * requests every frame. Server state changes arrive through BaseWeapon_OnChangeState, and
 * BeginFire and EndFire report back to the server only for the owner's weapons.
 */
using UnityEngine;
using System.Linq;
using Utils;
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.Plugs;
using MMO.Common.Operations;
using MMO.DbProxy.StaticData;
using MMO.Common;

namespace Core.Weapon
{
    // Классы описывающие визуальную часть оружия
    // 
    // WeaponController - Class that control attack and selection of weapon. Processing collision of beam weapon. Control the back animation of attack
    // 
    // WeaponView - Animation pass to weapon mechanics when attack
    //
    // WeaponViewEffect - Controll of effects in single weapon atack: attack effect(mesh), shoot effect(mesh or particle), bullets(particles), beam weapon(Laser object)
    // * BeginFire - Play effects of attack
    // * EndFire - Stop effects of attack and don't play endFire effect because of old asset name

    public class WeaponController : MonoBehaviour
    {
        // Визуальный эффект для пушек
        [Header("For beam and charged bullets weapond")]
        public WeaponViewEffect m_fireEffect;
        public WeaponViewEffect m_endFireEffect;
        /// <summary>
        /// Prefab spawned at the bullet spawn point while the shoot delay runs; its instance is
        /// kept in m_shootDelayEffect and faded out by EndFire.
        /// </summary>
        public ParticleSystem m_shootDelayEffectPref;
        //Маска для рассчета попадания луча пушки
        public LayerMask m_mask;

        //Тип стрельбы (Лучевая, снарядная, спрайтовая)
        public EWeaponShootType m_shootType;

        //Вид пушки
        [Header("In shop")]
        public WeaponView m_viewPref;

        public Sprite m_icon;

        //Модуль наведения пушки
        public TargetingModule m_targetingPref;

        //Создавать fire effect картинки только когда есть попадание
        public bool m_activeOnlyInSuccessHit;

        /// <summary>
        /// Set by Init, and most members use it without a null check, so they must not run before
        /// Init.
        /// </summary>
        private MMO.Client.Unity.Weapon.BaseWeapon m_baseWeapon;

        /// <summary>
        /// Maximum ray length for hit checks and beam length: bullet speed times bullet lifetime,
        /// so speed 50 and lifetime 2 give 100 units.
        /// </summary>
        private float m_traceDist;
        /// <summary>
        /// Visual firing flag, separate from the server-side BaseWeapon.State: BeginFire sets it,
        /// EndFire clears it, and Update does nothing past targeting while it is false.
        /// </summary>
        private bool m_inFire = false;
        /// <summary>
        /// Taken from the spawned WeaponView in InitVisual; every ray, effect and attack direction
        /// starts here.
        /// </summary>
        private Transform m_bulletSpawnPoint;

        private WeaponView m_weaponView;
        /// <summary>
        /// Current fire effect instance: created by CreateFireEffects for the LASER shoot type or
        /// by OnCastBullet for other types, and reset to null by DestroyFireEffects.
        /// </summary>
        private WeaponViewEffect m_fireEffects;

        /// <summary>
        /// Instance of m_targetingPref, created only for the local player's weapon; while it is
        /// null, firing is always allowed and bullet shots carry target id -1.
        /// </summary>
        private TargetingModule m_targeting;

        /// <summary>
        /// Time of the last OnCastBullet effect spawn, used to drop repeats that come within 0.1
        /// seconds.
        /// </summary>
        private float m_shootEffectSpawnTime;

        //Эффект в тот время пока крутятся стволы
        private ParticleSystem m_shootDelayEffect;

        //========================================================================
        public WeaponView View { get { return m_weaponView; } }
        public Transform BulletSpawnPoint { get { return m_bulletSpawnPoint; } }
        //========================================================================
        public bool IsInFire
        {
            get { return m_inFire; }
        }
        //========================================================================
        public WeaponSlot Slot { get; private set; }
        //=============================================================================
        public int Id
        {
            get
            {
                // Reading this before Init throws, because m_baseWeapon is only assigned there.
                return m_baseWeapon.Id;
            }
        }
        //=============================================================================
        public EWeaponSlotType SlotType { get { return (EWeaponSlotType)WeaponRecord.weapon_slot_type_id.Value; } }
        //=============================================================================
        public EWeaponType WeaponType { get { return (EWeaponType)WeaponRecord.weapon_type_id.Value; } }
        //=============================================================================
        public bool IsEnable { get; set; }
        //=============================================================================
        public MMO.Client.Unity.Weapon.BaseWeapon BaseWeapon
        {
            get { return m_baseWeapon; }
        }
        //=============================================================================
        public StaticData.weapon WeaponRecord { get; private set; }
        //=============================================================================
        public float BeginFireTime { get; private set; }
        #region Event Handlers
        //====================================================================================================
        protected void BaseWeapon_OnChangeState(MMO.Common.Operations.EWeaponState oldState)
        {
            // Only an Off to Begin change starts visual fire. Begin to Off, or any change into
            // Cooldown, stops it with bFromSv set, so EndFire skips its minimum firing time and
            // stops at once.
            if ((oldState == EWeaponState.Off) && (m_baseWeapon.State == EWeaponState.Begin))
                BeginFire();
            if ((oldState == EWeaponState.Begin) && (m_baseWeapon.State == EWeaponState.Off))
            {
                EndFire(true);
            }

            if (m_baseWeapon.State == EWeaponState.Cooldown)
            {
                EndFire(true);
            }
        }
        #endregion
        //=============================================================================
        // Инициализация рабочих полей, подписка на события визуального эффекта, создание дубля модельки визуального эффекта
        public void Init(MMO.Client.Unity.Weapon.BaseWeapon baseWeapon, WeaponSlot slot)
        {
            IsEnable = true;

            m_baseWeapon = baseWeapon;
            // Looks up the slot entry keyed by the weapon id and takes the first weapon record
            // with a matching type; First throws if no record matches.
            WeaponRecord = StaticDb.Instance.weaponslots[m_baseWeapon.Id].weapon.First(el => el.weapon_type_id == m_baseWeapon.WeaponTypeId);
            // Removed again in OnDestroy, so the BaseWeapon stops calling into this component once
            // it is destroyed.
            m_baseWeapon.onChangeState += BaseWeapon_OnChangeState;
            m_traceDist = StaticDb.Instance.bullet[baseWeapon.BulletId].speed.Value * StaticDb.Instance.bullet[baseWeapon.BulletId].life_time.Value;
            Slot = slot;

            // Must run after Slot is assigned, because InitVisual parents the view under
            // Slot.transform and reads Slot.m_type.
            InitVisual();

            // Targeting is created only for the owner, so IsCanFire always returns true for remote
            // copies.
            if (baseWeapon.Owner.IsMine)
            {
                if (m_targetingPref != null)
                {
                    m_targeting = Instantiate(m_targetingPref, transform, false);
                }

                if (m_targeting != null)
                {
                    m_targeting.Init(this);
                }
            }
        }
        //=============================================================================
        public bool IsCanFire()
        {
            // With no targeting module, firing is always allowed; otherwise the module decides.
            if (m_targeting == null)
                return true;

            return m_targeting.IsCanBeginFire();
        }
        //=============================================================================
        public void Attack()
        {
            // Primary attack works only for enabled, non-Laser weapons in an OSNOVNOE_OR slot. It
            // starts continuous visual fire, and Update then sends the shots.
            if (!IsEnable)
                return;

            if (WeaponType == EWeaponType.Laser)
                return;

            if (SlotType != EWeaponSlotType.OSNOVNOE_OR)
                return;

            if (IsCanFire())
            {
                BeginFire();
            }
        }
        //=============================================================================
        public void AltAttack()
        {
            // Alternate attack for DOP_OR slots. A positive shoot_delay goes through BeginFire so
            // Update can play the delay effect first. A zero or negative delay sends one shot at
            // once through UpdateBulletWeapon, without setting m_inFire.
            if (!IsEnable)
                return;

            if (SlotType != EWeaponSlotType.DOP_OR)
                return;

            if (IsCanFire()){ 

                float delayForView = this.WeaponRecord.shoot_delay.Value;

                if (delayForView > 0)
                {
                    BeginFire();
                }
                else
                {
                    UpdateBulletWeapon();
                }
            }
        }
        //=============================================================================
        public void ModuleAttack()
        {
            // Same delay split as AltAttack, but only for MODUL slots.
            if (!IsEnable)
                return;

            if (SlotType != EWeaponSlotType.MODUL)
                return;

            if (IsCanFire())
            {
                float delayForView = this.WeaponRecord.shoot_delay.Value;

                if(delayForView > 0)
                {
                    BeginFire();
                }
                else
                {
                    UpdateBulletWeapon();
                }
            }
        }
        //=============================================================================
        public void OnDeath()
        {
            // Uses the default bFromSv = false, so the minimum firing time in EndFire also applies
            // here.
            if (IsInFire)
                EndFire();
        }
        //=============================================================================
        public void BeginFire()
        {
            // A disabled weapon, one already firing, one in server cooldown or one of Laser weapon
            // type changes no state and sends nothing.
            if (!IsEnable)
                return;

            //If already in fire. 
            if (m_inFire)
                return;

            if (BaseWeapon.State == EWeaponState.Cooldown)
                return;

            if (WeaponType == EWeaponType.Laser)
                return;

            //Визуально начинаем стрельбу
            m_inFire = true;

            // Start time for both the shoot-delay window in Update and the minimum firing time in
            // EndFire.
            BeginFireTime = Time.time;

            float delayForView = this.WeaponRecord.shoot_delay.Value;

            // With no delay and no hit check, the beam appears at once; otherwise Update creates
            // it later. CreateFireEffects only acts for the LASER shoot type.
            if (delayForView <= 0 && !m_activeOnlyInSuccessHit)
            {
                CreateFireEffects();
            }

            // Only the owning client reports Begin to the server; remote copies follow
            // BaseWeapon_OnChangeState instead.
            if (m_baseWeapon.Owner.IsMine)
                Cl2Sv_ChangeWeaponState.SendRequest(Game.Instance.NetGame,
                    m_baseWeapon.Id, (byte)Slot.Type, EWeaponState.Begin);
        }
        //=============================================================================
        public void EndFire(bool bFromSv = false)
        {
            if (!IsEnable)
                return;

            //If not in fire
            if (!m_inFire)
                return;

            float delayForView = this.WeaponRecord.shoot_delay.Value;

            // A client-side stop is ignored until firing has lasted the shoot delay plus 0.5
            // seconds. With delay 1 and BeginFireTime 10, a call at 11.3 returns early and a call
            // at 11.6 goes through. Server-driven stops skip this check.
            if (!bFromSv && (Time.time - BeginFireTime - delayForView) < 0.5f)
                return;

            //Визуально выклчюаем стрельбу
            m_inFire = false;

            // Stops new emission and gives live particles two seconds before the object is
            // removed.
            if(m_shootDelayEffect != null)
            {
                m_shootDelayEffect.emissionRate = 0;
                Destroy(m_shootDelayEffect.gameObject, 2);
            }

            // Only the LASER shoot type keeps a lasting effect to tear down; other types spawn a
            // short-lived effect per shot in OnCastBullet.
            if (m_shootType == EWeaponShootType.LASER)
            {
                // If the beam was never shown, for example because the delay had not passed, it is
                // created here, so DestroyFireEffects still plays its end animation.
                if (m_fireEffects == null && !m_activeOnlyInSuccessHit)
                {
                    CreateFireEffects();
                }

                DestroyFireEffects();

                if (m_weaponView != null)
                    m_weaponView.EndFire();
            }

            // Only the owning client reports Off to the server.
            if (m_baseWeapon.Owner.IsMine)
                Cl2Sv_ChangeWeaponState.SendRequest(Game.Instance.NetGame,
                    m_baseWeapon.Id, (byte)Slot.Type, EWeaponState.Off);
        }
        //=============================================================================
        public void OnCastBullet()
        {
            // Per-shot visual for non-LASER shoot types; it does nothing for LASER.
            if (m_shootType != EWeaponShootType.LASER)
            {
                //Don't spawn effect two or more times in one piece of time
                if (Time.time - m_shootEffectSpawnTime < 0.1f)
                    return;

                m_shootEffectSpawnTime = Time.time;

                // Each shot spawns a new effect at the spawn point that destroys itself after 4.5
                // seconds; m_fireEffects is overwritten and tracks only the latest one.
                if (m_fireEffect != null)
                {
                    m_fireEffects = Instantiate<WeaponViewEffect>(m_fireEffect, m_bulletSpawnPoint);
                    m_fireEffects.transform.localPosition = Vector3.zero;
                    m_fireEffects.transform.localRotation = Quaternion.identity;
                    Destroy(m_fireEffects.gameObject, 4.5f);
                }

                // Plays one non-looping recoil cycle on the view.
                m_weaponView.PlayFireAnimation();
            }
        }
        //=============================================================================
        private void OnDestroy()
        {
            // The view was parented to the slot in InitVisual, so it is removed here explicitly
            // along with the event subscription.
            if (m_baseWeapon != null)
            {
                m_baseWeapon.onChangeState -= BaseWeapon_OnChangeState;
            }

            if (m_weaponView != null)
                Destroy(m_weaponView.gameObject);
        }
        //=============================================================================
        // Every frame we update the state of the weapon and renderer weapon effect
        private void Update()
        {
            // Targeting updates every frame, even when the weapon is not firing.
            if(m_targeting != null)
            {
                m_targeting.OnUpdate();
            }

            if (!m_inFire)
                return;

            //Проверка или у корабля разрешена стрельба
            if (BaseWeapon.State == EWeaponState.Cooldown)
                return;

            float delayForView = this.WeaponRecord.shoot_delay.Value;

            // Remote copies use a delay 0.1 seconds shorter, so with a 0.5 second record a remote
            // weapon leaves the delay phase at 0.4 seconds.
            if (!m_baseWeapon.Owner.IsMine)
                delayForView -= 0.1f;

            // During the delay window only the spin-up particle effect is created, once, and no
            // shots are sent.
            if (delayForView > 0 && Time.time - BeginFireTime < delayForView)
            {
                if(m_shootDelayEffect == null && m_shootDelayEffectPref != null)
                {
                    m_shootDelayEffect = Instantiate(m_shootDelayEffectPref, m_bulletSpawnPoint);
                    m_shootDelayEffect.transform.localPosition = Vector3.zero;
                    m_shootDelayEffect.transform.localRotation = Quaternion.identity;
                }
                return;
            }

            // With hit gating, the beam is shown only while a ray from the spawn point hits the
            // mask within m_traceDist. On a miss, the effect is torn down and nothing is sent this
            // frame; the next hit recreates it.
            if (m_activeOnlyInSuccessHit)
            {
                Vector3 dir = m_bulletSpawnPoint.forward;
                //Если пушка расположена в позиции лодки которую зеркалиться по Z, то выстрел происходит в другую сторону.
                if (m_bulletSpawnPoint.lossyScale.z < 0)
                    dir = -dir;

                // Does the ray intersect any objects excluding the player layer
                RaycastHit hit;
                Ray r = new Ray(m_bulletSpawnPoint.position, dir);
                
                bool isCast = Physics.Raycast(r, out hit, m_traceDist, m_mask.value);
                
                if (!isCast)
                {
                    DestroyFireEffects();

                    return;
                }
            }

            // Recreates the effect after a miss or once the delay has ended; for non-LASER types
            // CreateFireEffects creates nothing.
            if (m_fireEffects == null)
            {
                CreateFireEffects();
            }

            // Beam weapons update their length and send a targeted attack each frame; other types
            // request a bullet shot each frame.
            if (m_shootType == EWeaponShootType.LASER)
            {
                UpdateRayWeapon();
            }
            else
            {
                UpdateBulletWeapon();
            }
        }
        //=============================================================================
        private void CreateFireEffects()
        {
            //Create fire effect
            if (m_shootType == EWeaponShootType.LASER)
            {
                // The effect spawns at the spawn point and aligned with it. When m_localSpace is
                // false, it is then detached into world space so it no longer follows the weapon.
                m_fireEffects = Instantiate<WeaponViewEffect>(m_fireEffect, m_bulletSpawnPoint);
                m_fireEffects.transform.localPosition = Vector3.zero;
                m_fireEffects.transform.localRotation = Quaternion.identity;
                if (!m_fireEffects.m_localSpace) m_fireEffects.transform.parent = null;

                if (m_bulletSpawnPoint.lossyScale.z < 0)
                {
                    //If weapon spawn point has negative scale we set a new scale of spawn object with Z axis changed to (-1)
                    m_fireEffects.transform.localScale = new Vector3(1f, 1f, -1f);
                }

                // Starts the beam's width ramp and the view's looping recoil; the loop runs until
                // WeaponView.EndFire stops its coroutines.
                m_fireEffects.BeginFire();

                m_weaponView.BeginFire();
            }
        }
        //=============================================================================
        private void DestroyFireEffects(bool bWait = false)
        {
            // An effect still firing, or any effect when bWait is set, plays its end animation and
            // waits the delay EndFire returns before destruction; otherwise it is destroyed at
            // once. The field is cleared right away, so a new effect can be created while the old
            // one fades.
            if (m_fireEffects != null)
            {
                float effectEndFireTime = 0;

                if (m_fireEffects.InFire || bWait)
                    effectEndFireTime = m_fireEffects.EndFire();

                Destroy(m_fireEffects.gameObject, effectEndFireTime);
                m_fireEffects = null;
            }
        }
        //=============================================================================
        // Update the snap shoot bullet weapon
        private void UpdateBulletWeapon()
        {
            // Only the owner sends attack requests; for other players' weapons this only checks
            // its fields.
            if (m_baseWeapon == null)
                return;

            if (m_bulletSpawnPoint == null)
                return;

            //IMPORTANT: Send query about beginning the bullet threw - because our weapon - ammuniton shoot weapon
            if (m_baseWeapon.Owner.IsMine)
            {
                //Создаем запрос на партон
                Vector3 dir = m_bulletSpawnPoint.forward;
                if (m_bulletSpawnPoint.lossyScale.z < 0)
                    dir = -dir;

                // Without targeting, the shot is sent with target id -1; with targeting, it is
                // sent only while a target exists, so no target means no shot.
                if(m_targeting == null)
                    m_baseWeapon.TryAttack(m_bulletSpawnPoint.position, dir, (int)Slot.m_type, true, -1);
                else
                {
                    if (m_targeting.GetTarget() != null)
                    {
                        m_baseWeapon.TryAttack(m_bulletSpawnPoint.position, dir, (int)Slot.m_type, true, m_targeting.GetTarget().Item.Id);
                    }
                }
            }
        }
        //=============================================================================
        // Update the ray weapon
        private void UpdateRayWeapon()
        {
            // Beam length is the hit distance, or the full bullet range on a miss; that range
            // equals m_traceDist.
            Vector3 dir = m_bulletSpawnPoint.forward;

            if (m_bulletSpawnPoint.lossyScale.z < 0)
                dir = -dir;

            //Вычисляем реальную дистанцию луча
            RaycastHit hit;
            Ray r = new Ray(m_bulletSpawnPoint.position, dir);
            if (Physics.Raycast(r, out hit, m_traceDist, m_mask.value))
            {
                m_fireEffects.MaxDist = hit.distance;
            }
            else
            {
                m_fireEffects.MaxDist = StaticDb.Instance.bullet[m_baseWeapon.BulletId].life_time.Value
                    * StaticDb.Instance.bullet[m_baseWeapon.BulletId].speed.Value;
            }

            //IMPORTANT: Send query about beginning the bullet threw - because our weapon - ammuniton shoot weapon
            //Send urgent positions and bullet data to server
            if (!m_baseWeapon.Owner.IsMine)
                return;

            //Если луч может ударить, то удалаем запрос на выстрел из очереди и переопределяем его
            if (m_baseWeapon.IsCanAttack())
            {
                // When the weapon can attack, a second ray picks the target id, and the request
                // carries zero vectors for position and direction along with that id.
                int targetId = TraceBullet(m_bulletSpawnPoint);
                
                m_baseWeapon.TryAttack(Vector3.zero, Vector3.zero, (int)Slot.m_type, true, targetId);
                return;
            }
        }
        //=============================================================================
        // Определяем не собирается ли бить пушка по другому игроку
        private int TraceBullet(Transform from)
        {
            // Flips the ray direction when the spawn point is mirrored on Z, as the other rays do.
            Vector3 dir = from.forward;
            if (from.lossyScale.z < 0)
                dir = -dir;

            RaycastHit hit;
            Ray r = new Ray(from.position, dir);


            //Физический луч
            if (Physics.Raycast(r, out hit, m_traceDist, m_mask.value))
            {
                //IMPROTANT: ugly
                if (hit.collider.transform.parent == null)
                    return -1;

                // The ItemView is looked up on the hit collider's parent, not on the collider
                // itself; a hit on anything without one yields -1, the same as a miss.
                LevelObjects.ItemView view = hit.collider.transform.parent.GetComponent<LevelObjects.ItemView>();
                if (view)
                {
                    return view.Item.Id;
                }
            }
            return -1;
        }
        //=============================================================================
        protected void InitVisual()
        {
            // The view is placed at the slot's origin and told whether the slot is RIGHT so it can
            // mirror its model; its spawn point becomes this weapon's spawn point.
            WeaponView weaponView = Instantiate(m_viewPref, Slot.transform);
            weaponView.transform.localPosition = Vector3.zero;
            weaponView.transform.localRotation = Quaternion.identity;
            weaponView.Init(Slot.m_type == ESlotType.RIGHT);
            m_bulletSpawnPoint = weaponView.m_bulletSpawnPoint;
            m_weaponView = weaponView;
        }
    }
}
