using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SuperShootEmUp.Components
{
    /// <summary>
    /// Cell content; order matters because GetAdjacentCells treats Mine and later values as
    /// occupied.
    /// </summary>
    public enum GridElement
    {
        Empty,
        Mine,
        Object,
        CampSite,
        Destructable,
        Bonus
    }
}
