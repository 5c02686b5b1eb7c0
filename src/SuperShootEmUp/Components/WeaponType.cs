/*
 * Weapon kinds. None comes first and is the default value for an unset weapon.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SuperShootEmUp.Components
{
    public enum WeaponType
    {
        None,
        TankShell,
        Rocket,
        MachineGun,
        Mine,
        Laser3,
        Plasma
    }
}
