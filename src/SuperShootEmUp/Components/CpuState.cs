/*
 * Five named states, from Tracking to SeekingTarget, for a CPU player.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SuperShootEmUp.Components
{
    public enum CpuState
    {
        Tracking,
        Moving,
        Engaged,
        Camping,
        SeekingTarget
    }
}
