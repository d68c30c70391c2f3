/*
 * Code-behind for the time setting panel. ViewHandler.CheckNum holds the hour and minute boxes to
 * 0–23 and 0–59. The repeat-count box takes only whole numbers of at least 1, and focused hour
 * text is selected whole. Confirm shows a ConfirmDialog message and reports only an explicit true.
 */
using Prism.Commands;
using Prism.Ioc;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.Utils;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DrareVik.Protobuf;

namespace DrareVik.Client.Module.TimeTask.Views
{
    public partial class TimeSettingDialog : UserControl
    {
        public TimeSettingDialog()
        {
            InitializeComponent();
        }
        private void textBox_MAX23_TextChanged(object sender, TextChangedEventArgs e)
        {
            ViewHandler.CheckNum(sender, e, 0, 23);

        }
        private void textBox_MAX59_TextChanged(object sender, TextChangedEventArgs e)
        {
            ViewHandler.CheckNum(sender, e, 0, 59);
        }

        public void Ok()
        {

        }
        public TimeSetting TaskTime { get; set; }
        private void repeadTimes_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            int res = 0;
            TextChange[] tca = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(tca, 0);
            // Only the first entry in e.Changes is undone. For example, typing "x" at offset 0
            // before "3" fails TryParse, so the "x" is removed and the caret returns to 0. A "0"
            // typed into an empty box parses to 0, below 1, and is removed the same way. Clearing
            // the box gives text that fails TryParse, but AddedLength is 0, so nothing is removed.
            int offset = tca[0].Offset;
            if (!int.TryParse(txt.Text, out res))
            {
                txt.Text = txt.Text.Remove(offset, tca[0].AddedLength);
                txt.Select(offset, 0);
            }
            else if (res < 1)
            {
                txt.Text = txt.Text.Remove(offset, tca[0].AddedLength);
                txt.Select(offset, 0);
            }
        }

        public bool Confirm(string message)
        {
            return ConfirmDialog.Confirm(message) == true;
        }
        private void ActiveHour_GotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            textBox.SelectAll();
        }

    }
}
