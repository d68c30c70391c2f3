/*
 * Exposes three Prism commands for a dialog's Loaded, Unloaded and confirm actions. Each is
 * created on the first read of its property and cached in a backing field, so every binding gets
 * the same instance. The Loaded and confirm commands take the dialog, typed as
 * IBaseConfClusterDialog, as their command parameter; the Unloaded command takes none.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.ControlInterFace.BaseConf;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;

using System.Windows.Controls;
using System.Windows.Threading;

namespace DrareVik.Client.Controls.ViewModels;

/// <summary>
/// 主干交换机规划对话框控件
/// </summary>
public class BaseConfClusterDialogViewModel : BindableBase
{
    public BaseConfClusterDialogViewModel()
    {
    }


    /// <summary>
    /// 控件的Loaded
    /// </summary>
    private DelegateCommand<IBaseConfClusterDialog>? loadedCommand;
    /// <summary>
    /// The ?? assignment builds the command only on the first read; every later read returns the
    /// cached instance.
    /// </summary>
    public DelegateCommand<IBaseConfClusterDialog>? LoadedCommand =>
         loadedCommand ?? (loadedCommand = new DelegateCommand<IBaseConfClusterDialog>(ExecuteLoadedCommand));

    /// <summary>
    /// Loaded执行
    /// </summary>
    /// <param name="dialog"></param>
    private void ExecuteLoadedCommand(IBaseConfClusterDialog dialog)
    {

    }

    /// <summary>
    /// 控件的Unloaded
    /// </summary>
    private DelegateCommand? unloadedCommand;
    public DelegateCommand? UnloadedCommand =>
         unloadedCommand ?? (unloadedCommand = new DelegateCommand(ExecuteUnloadedCommand));

    /// <summary>
    /// Unloaded执行
    /// </summary>
    private void ExecuteUnloadedCommand()
    {
    }



    /// <summary>
    /// 确认
    /// </summary>
    private DelegateCommand<IBaseConfClusterDialog>? confirmCmd;
    /// <summary>
    /// The binding must pass the dialog as its CommandParameter, because DelegateCommand&lt;T&gt;
    /// casts that parameter to IBaseConfClusterDialog before calling the handler.
    /// </summary>
    public DelegateCommand<IBaseConfClusterDialog>? ConfirmCmd =>
         confirmCmd ?? (confirmCmd = new DelegateCommand<IBaseConfClusterDialog>(ExecuteConfirmCmd));

    /// <summary>
    /// 确认执行
    /// </summary>
    /// <param name="dialog"></param>
    private void ExecuteConfirmCmd(IBaseConfClusterDialog dialog)
    {

    }

}
