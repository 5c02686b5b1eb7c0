/*
 * Tells a Normal explosion apart from a Bullet one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SuperShootEmUp.Components
{
    public enum ExplosionType
    {
        Normal,
        Bullet
    }
}
