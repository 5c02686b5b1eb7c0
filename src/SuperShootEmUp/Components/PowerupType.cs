/*
 * Powerup kinds. None comes first, so a default value means no powerup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SuperShootEmUp.Components
{
    public enum PowerupType
    {
        None,
        Speed,
        Rocket,
        Energy,
        Wheel,
        Shield,
        Laser3,
        Mines,
        Plasma
    }
}
