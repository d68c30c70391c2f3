/*
 * Content of a Prism dialog that edits or creates a group node. EditOrCreateGroup opens it through
 * IDialogService under the name "GroupConfDialog", passes the node as the "GroupOrTermTreeNode"
 * parameter, and returns whether the dialog ended with OK. The channel text box is guarded in
 * three stages. LimitNumber drops non-digit typing, TextBoxForText_TextChanged normalises and
 * bounds the value, and losing focus hands the final check to the view model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Utils;
using Prism.Services.Dialogs;
using DrareVik.Protobuf;
using System.Text.RegularExpressions;
using DrareVik.Client.Controls.ViewModels;

namespace DrareVik.Client.Controls.Views
{
    /// <summary>
    /// GroupConfDialog.xaml 的交互逻辑
    /// </summary>
    public partial class GroupConfDialog : UserControl
    {
        private List<TermInfo> termList = new List<TermInfo>();
        /// <summary>
        /// The callback runs before ShowDialog returns, so confirmed holds the dialog result when
        /// it is returned.
        /// </summary>
        public static bool EditOrCreateGroup(GroupOrTermTreeNode groupData)
        {
            bool confirmed = false;
            var dialogService = ServiceLocator.GetService<IDialogService>();
            dialogService.ShowDialog("GroupConfDialog", new DialogParameters() { { "GroupOrTermTreeNode", groupData } }, (result) =>
            {
                confirmed = result.Result == ButtonResult.OK;
            });
            return confirmed;
        }

        public GroupConfDialog()
        {
            InitializeComponent();
        }

        void BtnClose_Click(object sender, RoutedEventArgs e)
        {
        }
        void BtnMin_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Runs the view model's channel rules once the channel box loses focus.
        /// </summary>
        private void ChannelTB_LostFocus(object sender, RoutedEventArgs e)
        {
            (DataContext as GroupConfDialogViewModel)?.LostFocusCommand.Execute(null);
        }
        /// <summary>
        /// Marks the input as handled, which discards it, when the typed text holds any non-digit.
        /// "12" passes and "1a" is dropped.
        /// </summary>
        public void LimitNumber(object sender, TextCompositionEventArgs e)
        {
            Regex re = new Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }
        private void TextBoxForText_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string s = ChannelTB.Text;
                if (s == "" || s == null) //文本框被清空了就退出执行，不然会提示bug
                {
                    return;
                }
                // Parsing removes leading zeros: "0012" becomes 12 and the text is rewritten as
                // "12". Rewriting Text raises TextChanged again, and that second pass finds an
                // in-range value and returns.
                int channel = int.Parse(ChannelTB.Text); //文本框内容无法转换为整数时触发异常并退出
                ChannelTB.Text = channel.ToString();
                if (channel < 10000 && channel > 0)
                {
                    return;
                }
                else
                {
                    // Values outside 1 to 9999 are cut to their first two characters: 12345
                    // becomes "12". A single-character text such as "0" makes Remove(2) throw, so
                    // the catch leaves the text as it is.
                    ChannelTB.Text = ChannelTB.Text.Remove(2);
                    ChannelTB.SelectionStart = ChannelTB.Text.Length; //将光标（Caret）设置到文本的最后一个字符后面位置。
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
