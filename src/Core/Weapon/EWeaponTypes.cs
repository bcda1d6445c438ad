/*
 * Two weapon enums, one for the kind of shot and one for the animation; members count from zero in
 * declared order.
 */
namespace Core.Weapon
{
    //Тип стрельбы: лучевая, снарядная, спрайтовая
    public enum EWeaponShootType
    {
        LASER,
        BULLET,
        SPRITE,
    }
    //=====================================================
    public enum EWeaponAnimationType
    {
        MOVE_BACK,
        SAW,
        ROTATE,
        PARTICLES,
    }
}
