/*
 * Handler signature for visual game events carrying GameVisualEventArgs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SuperShootEmUp.Components
{
    public delegate void GameVisualEventHandler(object sender, GameVisualEventArgs e);
}
