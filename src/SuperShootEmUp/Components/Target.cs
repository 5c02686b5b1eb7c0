/*
 * A 32 by 32 Grid that shows one image: SetImage loads a bitmap from a relative URI, replaces any
 * earlier child and draws the bitmap at its own size without stretching.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SuperShootEmUp.Components
{
    public class Target : Grid
    {
        public Target()
        {
            Width = 32;
            Height = 32;
        }

        public void SetImage(string url)
        {
            BitmapImage bmp = new BitmapImage(new Uri(url, UriKind.Relative));
            Image i = new Image();
            i.Source = bmp;
            i.Stretch = System.Windows.Media.Stretch.None;
            Children.Clear();
            Children.Add(i);
        }
    }
}
