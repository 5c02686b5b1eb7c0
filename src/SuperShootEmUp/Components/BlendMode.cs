/*
 * Names four blending choices: alpha blend, additive, subtractive, or None.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SuperShootEmUp.Components
{
    public enum BlendMode
    {
        AlphaBlend,
        Additive,
        Subtractive,
        None
    }
}
