/*
 * Builds a horizontal strip of an image and a text, both created once in the constructor. Image
 * takes a file path and loads it, and Text writes straight through to the text block.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DrareVik.Client.Core.Controls
{
    /// <summary>The main window's logo and banner: an image (a file path) beside a text.</summary>
    public class Banner : StackPanel
    {
        private readonly System.Windows.Controls.Image image = new() { Stretch = System.Windows.Media.Stretch.Uniform };
        private readonly TextBlock text = new() { VerticalAlignment = VerticalAlignment.Center };
        private string imagePath;

        public Banner()
        {
            Orientation = Orientation.Horizontal;
            Children.Add(image);
            Children.Add(text);
        }

        public string Image
        {
            get => imagePath;
            set
            {
                imagePath = value;
                // A null path or one naming no existing file clears the picture instead of
                // throwing, yet the getter still returns the path as given.
                image.Source = File.Exists(value) ? new BitmapImage(new Uri(value)) : null;
            }
        }

        public string Text
        {
            get => text.Text;
            set => text.Text = value;
        }
    }
}
