/*
 * Distance band, Close, Medium or Far, that GetCellNearTarget maps to random offsets.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SuperShootEmUp.Components
{
    public enum TargetMovePosition
    {
        Close,
        Medium,
        Far
    }
}
