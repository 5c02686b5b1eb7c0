/*
 * Says whether something plays a single time or repeats in a loop.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SuperShootEmUp.Components
{
    public enum LoopState
    {
        PlayOnce,
        Loop
    }
}
