using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SuperShootEmUp.Components
{
    /// <summary>
    /// Game mode.
    /// </summary>
    public enum GameType
    {
        Shooter,
        Battle
    }
}
