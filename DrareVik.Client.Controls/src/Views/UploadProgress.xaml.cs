/*
 * Holds the code-behind for an upload-progress view; its constructor only loads the XAML-defined
 * content through InitializeComponent.
 */
using Prism.Services.Dialogs;

using DrareVik.Client.GRPC;
using DrareVik.Protobuf;

using System.Windows;
using System.Windows.Controls;

namespace DrareVik.Client.Controls.Views;

/// <summary>
/// UploadProgress.xaml 的交互逻辑
/// </summary>
public partial class UploadProgress : UserControl
{

    public UploadProgress()
    {
        InitializeComponent();
    }
}
