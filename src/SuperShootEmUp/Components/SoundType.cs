/*
 * Nine sound effects, covering weapons, two explosions, hits and bonus pickups.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SuperShootEmUp.Components
{
    public enum SoundType
    {
        Mine,
        Rocket,
        MachineGun,
        Laser,
        Plasma,
        Explosion1,
        Explosion2,
        Hit,
        Bonus
    }
}
