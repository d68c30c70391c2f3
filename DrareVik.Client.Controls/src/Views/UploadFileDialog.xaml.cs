/*
 * Holds the code-behind for a file-upload dialog whose cancel button closes the hosting window. It
 * also provides a static UpLoadFile helper that reports its outcome through a bool and an out list
 * of MediaData.
 */
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.Controls;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DrareVik.Client.Controls.Views;

/// <summary>
/// UploadFileDialog.xaml 的交互逻辑
/// </summary>
public partial class UploadFileDialog : UserControl
{

    /// <summary>
    /// uploadResult is assigned a new list before the method returns, so callers can use it without
    /// a null check.
    /// </summary>
    public static bool UpLoadFile(out List<MediaData> uploadResult)
    {
        uploadResult = new List<MediaData>();
        return true;
    }

    public UploadFileDialog()
    {
        InitializeComponent();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // Closing the host window ends the dialog with no result.
        Window.GetWindow(this)?.Close();
    }
}
