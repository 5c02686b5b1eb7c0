/*
 * Playback direction: stopped, running forward, or running backward.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SuperShootEmUp.Components
{
    public enum PlayState
    {
        Stopped,
        Forward,
        Backward
    }
}
