using System;
using System.Windows;
using System.Windows.Controls;

namespace DrareVik.Client.Core.Utils
{
    public class ViewHandler
    {
        public static void CheckNum(object sender, TextChangedEventArgs e, int? min, int? max)
        {
            var textBox = sender as TextBox;
            int i = 0;
            TextChange[] changes = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(changes, 0);
            // Only the first change is undone when the text is not a number.
            int offset = changes[0].Offset;
            //验证是否为整数。
            if (!int.TryParse(textBox.Text, out i))//判断非数字
            {
                textBox.Text = textBox.Text.Remove(offset, changes[0].AddedLength);
                textBox.Select(offset, 0);
                int.TryParse(textBox.Text, out i);
            }
            // The checks compare the text left after the change is undone; if that is still not
            // a number, i is 0.
            if (min.HasValue && i < min)
            {
                textBox.Text = min.Value.ToString();
            }
            if (max.HasValue && i > max)
            {
                textBox.Text = max.Value.ToString();
            }
        }
    }
}
