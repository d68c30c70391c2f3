/*
 * Splits an IPv4 address entry into four text boxes, part1 to part4, and moves focus between them
 * as if they were one field. Typed input is filtered to digits. On each change a box's text is
 * clamped to 0..255, and focus jumps forward once the box reaches its MaxLength. Key handlers move
 * focus forward on Enter, Right or the keypad decimal key, and backward on Left or Backspace at
 * the box edges. GetIpAddress joins the boxes with dots, and SetAddress fills them from a dotted
 * string.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace DrareVik.Client.Core.Controls
{
    /// <summary>
    /// IpAddressControl.xaml 的交互逻辑
    /// </summary>
    public partial class IpAddressControl : UserControl
    {
        public IpAddressControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Handles backward moves for the last box. Backspace in an empty box lands at the end of
        /// part3, and Left with the caret at position 0 also goes to part3. This handler has no
        /// forward move.
        /// </summary>
        private void Part4_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Back)
            {
                if (part4.Text.Equals(""))
                {
                    //按下退格键且当前框为空时，回到上一个框的末尾
                    part3.CaretIndex = part3.Text.Length;
                    part3.Focus();
                }
            }
            if (e.Key == System.Windows.Input.Key.Left && this.part4.CaretIndex == 0)
            {
                this.part3.Focus();
                e.Handled = true;
            }
        }

        private void Part2_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Back)
            {
                if (part2.Text.Equals(""))
                {
                    //按下退格键且当前框为空时，回到上一个框的末尾
                    part1.CaretIndex = part1.Text.Length;
                    part1.Focus();
                }
            }
            // A forward move needs a non-empty box, so focus stays on an empty part. Right and the
            // keypad decimal key only count when the caret is after the last digit. Example: part2
            // holds "16" with the caret at 2, so pressing Right focuses part3.
            if ((e.Key == System.Windows.Input.Key.Enter && this.part2.Text.Length > 0) || (e.Key == System.Windows.Input.Key.Right && this.part2.Text.Length > 0 && this.part2.CaretIndex == this.part2.Text.Length) || (e.Key == System.Windows.Input.Key.Decimal && this.part2.Text.Length > 0 && this.part2.CaretIndex == this.part2.Text.Length))
            {
                this.part3.Focus();
                e.Handled = true;
            }
            if (e.Key == System.Windows.Input.Key.Left && this.part2.CaretIndex == 0)
            {
                this.part1.Focus();
                e.Handled = true;
            }
        }
        private void Part3_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Back)
            {
                if (part3.Text.Equals(""))
                {
                    //按下退格键且当前框为空时，回到上一个框的末尾
                    part2.CaretIndex = part2.Text.Length;
                    part2.Focus();
                }
            }
            if ((e.Key == System.Windows.Input.Key.Enter && this.part3.Text.Length > 0) || (e.Key == System.Windows.Input.Key.Right && this.part3.Text.Length > 0 && this.part3.CaretIndex == this.part3.Text.Length) || (e.Key == System.Windows.Input.Key.Decimal && this.part3.Text.Length > 0 && this.part3.CaretIndex == this.part3.Text.Length))
            {
                this.part4.Focus();
                e.Handled = true;
            }
            if (e.Key == System.Windows.Input.Key.Left && this.part3.CaretIndex == 0)
            {
                this.part2.Focus();
                e.Handled = true;
            }
        }
        /// <summary>
        /// The first box has only forward moves, handled in the preview phase, under the same three
        /// conditions as the middle boxes.
        /// </summary>
        private void Part1_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ((e.Key == System.Windows.Input.Key.Enter && this.part1.Text.Length > 0) || (e.Key == System.Windows.Input.Key.Right && this.part1.Text.Length > 0 && this.part1.CaretIndex == this.part1.Text.Length) || (e.Key == System.Windows.Input.Key.Decimal && this.part1.Text.Length > 0 && this.part1.CaretIndex == this.part1.Text.Length))
            {
                this.part2.Focus();
                e.Handled = true;
            }
        }
        /// <summary>
        /// This filter lets only digits through, so a part never holds '.' or '-', which would
        /// leave extra dots in the address.
        /// </summary>
        private void tb_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digits, so input such as "1a" is rejected whole
            // rather than trimmed.
            Regex re = new Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }

        //监听文本改变
        private void tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty box makes int.Parse throw, which lands in the catch and skips both the
            // clamp and the focus jump, so clearing a box leaves it empty.
            try
            {
                var txt = sender as TextBox;
                var content = txt.Text;
                var max = 255;
                var min = 0;
                //判断输入的数字是否大于255或小于0，
                //因为ip地址只能到255
                //判断是否越界
                if (int.Parse(content) < min || int.Parse(content) > max)
                {
                    //小于0以0算，大于255以255算
                    txt.Text = int.Parse(content) < min ? min.ToString() : max.ToString();
                }
                // Chooses the next box by the sender's name, and the last box has no successor.
                // Example: if a box's MaxLength is 3, typing "300" into part1 first becomes "255",
                // whose length of 3 then moves focus to part2.
                switch (txt.Name)
                {
                    case nameof(part1):
                        if (txt.Text.Length == txt.MaxLength)
                        {
                            //跳转下一个文本框
                            this.part2.Focus();
                        }
                        break;
                    case nameof(part2):
                        if (txt.Text.Length == txt.MaxLength)
                        {
                            //跳转下一个文本框
                            this.part3.Focus();
                        }
                        break;
                    case nameof(part3):
                        if (txt.Text.Length == txt.MaxLength)
                        {
                            //跳转下一个文本框
                            this.part4.Focus();
                        }
                        break;
                    case nameof(part4):
                        break;
                }
            }
            catch (Exception)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 获取插件值
        /// </summary>
        /// <returns></returns>
        public string GetIpAddress()
        {
            // Joins the four boxes with dots in order. Each text goes in as it stands, with no
            // range check at this point.
            return $"{part1.Text??"0"}.{part2.Text??"0"}.{part3.Text ?? "0"}.{part4.Text ?? "0"}";
        }

        /// <summary>
        /// 设置插件值
        /// </summary>
        public void SetAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address)) return;
            try
            {
                // Parts are assigned in order. An address with fewer than four segments fills the
                // leading boxes, then throws on the missing index, and the empty catch swallows
                // that. Only the first part goes through its parsed value, so "010" becomes "10"
                // there while later parts keep their text as given. Non-numeric segments are
                // skipped.
                var arr = address.Split('.');
                if (int.TryParse(arr[0], out var first)) { this.part1.Text = first.ToString(); }
                if (int.TryParse(arr[1], out _)) { this.part2.Text = arr[1]; }
                if (int.TryParse(arr[2], out _)) { this.part3.Text = arr[2]; }
                if (int.TryParse(arr[3], out _)) { this.part4.Text = arr[3]; }
            }
            catch (Exception)
            {
            }
        }
    }
}
