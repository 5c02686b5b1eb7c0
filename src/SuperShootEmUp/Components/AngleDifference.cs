/*
 * Lists three outcomes, Same, Less and More, for comparing one angle with another.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SuperShootEmUp.Components
{
    public enum AngleDifference
    {
        Same,
        Less,
        More
    }
}
