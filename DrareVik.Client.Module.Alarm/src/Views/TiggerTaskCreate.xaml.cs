/*
 * Code-behind of the trigger task dialog. Its static helper opens the dialog through Prism's
 * dialog service and reports whether it closed with OK. Its text boxes select all their text when
 * they gain focus.
 */
using Prism.Common;
using Prism.Services.Dialogs;
using DrareVik.Client.Core.Utils;
using DrareVik.Protobuf;
using System.Windows.Controls;

namespace DrareVik.Client.Module.Alarm.Views;

/// <summary>
/// TiggerTaskCreate.xaml 的交互逻辑
/// </summary>
public partial class TiggerTaskCreate : UserControl
{
	public static bool EditTask(TriggerTaskInfo triggerTaskInfo = null)
	{
		var dialog = ServiceLocator.GetService<IDialogService>();

		bool result = false;

		// The task, null included, reaches the dialog under the key "TriggerTask".
		var dp = new DialogParameters { { "TriggerTask", triggerTaskInfo } };
		dialog.ShowDialog(nameof(TiggerTaskCreate), dp, p =>
		{
			// Any other result, such as a close without a choice, leaves result false.
			if (p.Result == ButtonResult.OK)
			{
				result = true;
			}

		});

		// ShowDialog is modal and runs the callback on close, so result is already final here.
		return result;

	}
	public TiggerTaskCreate()
	{
		InitializeComponent();
	}

	private void TextBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
	{
        var tb = sender as TextBox;
        tb.SelectAll();
    }
}
