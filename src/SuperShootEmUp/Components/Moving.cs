/*
 * A movement direction (left, right, forward, backward), or None when not moving.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SuperShootEmUp.Components
{
    public enum Moving
    {
        None,
        Left,
        Right,
        Forward,
        Backward
    }
}
