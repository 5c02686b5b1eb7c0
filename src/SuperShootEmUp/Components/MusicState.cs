/*
 * Music playback stage: stopped, fading in, playing, or fading out.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SuperShootEmUp.Components
{
    public enum MusicState
    {
        Stopped,
        FadingIn,
        Playing,
        FadingOut
    }
}
