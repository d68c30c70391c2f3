/*
 * Wraps one TextTask for display and turns its Edit, Delete and Play commands into calls to
 * TextTaskDelegate. Each call passes the task and a command string, so whoever sets the delegate
 * decides what each command does.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Protobuf;

namespace DrareVik.Client.Module.RealTime.ViewModels;

public partial class TextTaskNode : ObservableObject
{

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Name))]
    [NotifyPropertyChangedFor(nameof(Text))]
    private TextTask textTask;

    /// <summary>
    /// Set by the owning page. If it is unset, every command does nothing.
    /// </summary>
    public Action<TextTask, string> TextTaskDelegate;

    public TextTaskNode(TextTask textTask)
    {
        this.textTask = textTask;
    }


    public string Name { get => TextTask.Name; }

    public string Text { get => TextTask.Text; }

    [RelayCommand]
    private void Edit()
    {
        TextTaskDelegate?.Invoke(TextTask, "edit");
    }

    [RelayCommand]
    private void Delete()
    {
        TextTaskDelegate?.Invoke(TextTask, "delete");
    }

    [RelayCommand]
    private void Play()
    {

        // Only exceptions thrown before the handler's first await reach this catch.
        try
        {
            TextTaskDelegate?.Invoke(TextTask, "play");
        }
        catch
        {
            ConfirmDialog.Confirm("未知错误，请尝试从新编辑文本。");

        }
    }


}
