/*
 * Holds the code-behind for a terminal-selection dialog, together with a static helper that opens
 * the dialog through Prism's dialog service. SelectTerms passes a copy of the given nodes as the
 * "TermList" parameter and waits for the modal dialog to close. It copies back the "TermList" list
 * the dialog returns only when the dialog closes with OK. The close and cancel buttons shut the
 * host window directly, so the result is not OK and SelectTerms reports false with an empty list.
 */
using Prism.Common;
using Prism.Services.Dialogs;

using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Controls;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database;
using DrareVik.Client.GRPC;

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


using DeviceStatus = DrareVik.Protobuf.DeviceStatus;
using MenuItem = System.Windows.Controls.MenuItem;

namespace DrareVik.Client.Controls.Views
{
    /// <summary>
    /// TermSelectDialog.xaml 的交互逻辑
    /// </summary>
    public partial class TermSelectDialog : UserControl
    {

        /// <summary>
        /// The result is never null; in every outcome except OK with a non-null list, it is an
        /// empty list. For example, if the user presses cancel, the result is not OK, so the method
        /// returns false and result.Count is 0.
        /// </summary>
        public static bool SelectTerms(IList<GroupOrTermTreeNode> DevList, out IList<GroupOrTermTreeNode> result)
        {

            List<GroupOrTermTreeNode> resultTmp = new List<GroupOrTermTreeNode>();
            bool confirmed = false;
            var dialogService = ServiceLocator.GetService<IDialogService>();
            // DevList.ToList() hands the dialog a new list, so entries the dialog adds or removes
            // do not change the caller's list.
            dialogService.ShowDialog("TermSelectDialog", new DialogParameters { { "TermList", DevList.ToList() } },
                 dialogResult =>
                 {
                     if (dialogResult.Result == ButtonResult.OK)
                     {
                         List<GroupOrTermTreeNode>? resultList = null;
                         if (dialogResult.Parameters.TryGetValue<List<GroupOrTermTreeNode>>("TermList", out resultList))
                         {
                             if (resultList != null)
                             {
                                 resultTmp.AddRange(resultList);
                                 confirmed = true;
                             };
                         }
                     }
                 });
            // ShowDialog is modal and blocks until the window closes, so by this point the
            // callback has already filled resultTmp and set confirmed.
            result = resultTmp;
            return confirmed;

        }





        public TermSelectDialog()
        {
            InitializeComponent();
        }

        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {

        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing the host window ends the dialog with no result.
            Window.GetWindow(this)?.Close();
        }






        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Closing the host window ends the dialog with no result.
            Window.GetWindow(this)?.Close();
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {

        }

    }
}
