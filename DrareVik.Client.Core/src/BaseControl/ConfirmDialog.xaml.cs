/*
 * Shows a modal confirmation window and turns the user's click into a bool? result. One
 * constructor takes explicit button visibilities, texts and an optional file list. The other picks
 * the title, message and button texts from application resources by DialogType. Both make the
 * confirm button return true; the two cancel buttons and the minimize and close buttons return
 * false. Both also let the toolbar drag the window once it has loaded. The static Confirm
 * overloads build a dialog, set the main window as its owner and block in ShowDialog until one of
 * those handlers closes it, and AboutToPlay reduces that result to a plain bool.
 */
using DrareVik.Protobuf;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace DrareVik.Client.Core.BaseControl;

public partial class ConfirmDialog : Window
{
    #region 构造方法
    /// <summary>
    /// 确认对话框的构造方法
    /// </summary>
    /// <param name="ConfirmBtnVisibility">确认按钮可见性</param>
    /// <param name="cancelBtn1Visibility">取消按钮1可见性</param>
    /// <param name="cancelBtn2Visibility">取消按钮2可见性</param>
    /// <param name="title">对话框标题</param>
    /// <param name="message">对话框消息</param>
    /// <param name="confirmBtn">确认按钮文本内容</param>
    /// <param name="cancelBtn1">取消按钮1内容</param>
    /// <param name="cancelBtn2">取消按钮2内容</param>
    /// <param name="fileList">文件列表</param>
    public ConfirmDialog(Visibility ConfirmBtnVisibility, Visibility cancelBtn1Visibility, Visibility cancelBtn2Visibility,
        string title = null, string message = null, string confirmBtn = null, string cancelBtn1 = null, string cancelBtn2 = null,
        List<string> fileList = null)
    {
        // InitializeComponent must run first, because every named element used below (NotisList,
        // _Title, the buttons) is created by it.
        InitializeComponent();

        // Any non-null list, even an empty one, makes the list visible; with null the list keeps
        // the visibility the XAML gives it.
        if (fileList is { })
        {
            ObservableCollection<string> collection = new();
            collection.AddRange(fileList);
            NotisList.ItemsSource = collection;
            NotisList.Visibility = Visibility.Visible;
        }
        // Null text and content arguments are assigned as they are, so a button left at its
        // default null content shows no text.
        _Title.Content = title;
        Notis.Text = message;
        ConfirmBtn.Visibility = ConfirmBtnVisibility;
        CancelBtn1.Visibility = cancelBtn1Visibility;
        CancelBtn2.Visibility = cancelBtn2Visibility;
        ConfirmBtn.Content = confirmBtn;
        CancelBtn1.Content = cancelBtn1; CancelBtn2.Content = cancelBtn2;

        // The method group Confirm here binds to the private (object, RoutedEventArgs) handler,
        // not to the static overloads, because only that one matches the Click delegate.
        ConfirmBtn.Click += Confirm; CancelBtn1.Click += Cancel; CancelBtn2.Click += Cancel;
        //点击关闭按钮  
        BtnMin.Click += Cancel;
        BtnClose.Click += Cancel;
        // The toolbar hook is added on Loaded, once the visual tree is ready; DragMove is only
        // valid while the left button is down, so presses of other buttons are ignored.
        Loaded += (_, _) =>
        {
            this.ToolBar.MouseDown += (_, e) =>
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            };
        };
    }

    /// <summary>
    /// 确认对话框的构造方法
    /// </summary>
    /// <param name="type">弹窗类型</param>
    /// <param name="message">提示信息</param>
    public ConfirmDialog(DialogType type, string message)
    {
        InitializeComponent();
        // Owned by the main window and kept off the taskbar, so it stays above the main window
        // instead of showing as a separate task.
        this.Owner = Application.Current.MainWindow;
        this.ShowInTaskbar = false;
        // Only DialogType.Message uses the message argument; every other handled type reads its
        // text from the resource keys below. A type with no branch, such as Custom, keeps the
        // title, message and button texts from the XAML.
        if (type == DialogType.Exit)
        {
            _Title.Content = Application.Current.FindResource("BtnOK") as string;
            this.Notis.Text = Application.Current.FindResource("LogoutMsgTx") as string;
            this.ConfirmBtn.Content = Application.Current.FindResource("YesTx") as string;
            this.CancelBtn2.Content = Application.Current.FindResource("No2Tx") as string;
        }
        else if (type == DialogType.LogOut)
        {
            _Title.Content = Application.Current.FindResource("LogoutTx") as string;
            this.Notis.Text = Application.Current.FindResource("LogoutMsg2Tx") as string;
            // LogOut is the only type that shows CancelBtn1, giving three choices; both cancel
            // buttons still return false, so callers cannot tell them apart from the result.
            this.CancelBtn1.Visibility = Visibility.Visible;
            this.ConfirmBtn.Content = Application.Current.FindResource("YesTx") as string;
            this.CancelBtn1.Content = Application.Current.FindResource("No2Tx") as string;
            this.CancelBtn2.Content = Application.Current.FindResource("BtnCancel") as string;
        }
        else if (type == DialogType.Recover)
        {
            _Title.Content = Application.Current.FindResource("BtnOK") as string;
            this.Notis.Text = Application.Current.FindResource("ResetFileMsgTx") as string;
            this.ConfirmBtn.Content = Application.Current.FindResource("YesTx") as string;
            this.CancelBtn2.Content = Application.Current.FindResource("No2Tx") as string;
        }
        else if (type == DialogType.SaveConfig)
        {
            _Title.Content = Application.Current.FindResource("DialogTitle") as string;
            this.Notis.Text = Application.Current.FindResource("SaveCloseTx") as string;
            this.ConfirmBtn.Content = Application.Current.FindResource("CloseTx") as string;
            this.CancelBtn2.Content = Application.Current.FindResource("CancelOptTx") as string;
        }
        else if (type == DialogType.DelTerm)
        {
            _Title.Content = Application.Current.FindResource("BtnOK") as string;
            this.Notis.Text = Application.Current.FindResource("DelTermTx") as string;
            this.ConfirmBtn.Content = Application.Current.FindResource("YesTx") as string;
            this.CancelBtn2.Content = Application.Current.FindResource("No2Tx") as string;
        }
        else if (type == DialogType.DelGroup)
        {
            _Title.Content = Application.Current.FindResource("BtnOK") as string;
            this.Notis.Text = Application.Current.FindResource("DelGroupTx") as string;
            this.ConfirmBtn.Content = Application.Current.FindResource("YesTx") as string;
            this.CancelBtn2.Content = Application.Current.FindResource("No2Tx") as string;
        }
        else if (type == DialogType.DelUser)
        {
            _Title.Content = Application.Current.FindResource("BtnOK") as string;
            this.Notis.Text = Application.Current.FindResource("DelUserTx") as string;
            this.ConfirmBtn.Content = Application.Current.FindResource("YesTx") as string;
            this.CancelBtn2.Content = Application.Current.FindResource("No2Tx") as string;
        }
        else if (type == DialogType.DelAlarm)
        {
            _Title.Content = Application.Current.FindResource("BtnOK") as string;
            this.Notis.Text = Application.Current.FindResource("DelAlarmTx") as string;
            this.ConfirmBtn.Content = Application.Current.FindResource("YesTx") as string;
            this.CancelBtn2.Content = Application.Current.FindResource("No2Tx") as string;
        }
        else if (type == DialogType.DelArea)
        {
            _Title.Content = Application.Current.FindResource("BtnOK") as string;
            this.Notis.Text = Application.Current.FindResource("DelAreaTx") as string;
            this.ConfirmBtn.Content = Application.Current.FindResource("YesTx") as string;
            this.CancelBtn2.Content = Application.Current.FindResource("No2Tx") as string;
        }
        else if (type == DialogType.DelTask)
        {
            _Title.Content = Application.Current.FindResource("BtnOK") as string;
            this.Notis.Text = Application.Current.FindResource("DelTaskTx") as string;
            this.ConfirmBtn.Content = Application.Current.FindResource("YesTx") as string;
            this.CancelBtn2.Content = Application.Current.FindResource("No2Tx") as string;
        }
        else if (type == DialogType.Message)
        {
            _Title.Content = Application.Current.FindResource("DialogTitle") as string;
            this.Notis.Text = message;
            this.ConfirmBtn.Content = Application.Current.FindResource("BtnOK") as string;
            this.CancelBtn2.Content = Application.Current.FindResource("BtnCancel") as string;
        }

        // Same wiring as the other constructor: confirm yields true, every other button yields
        // false.
        ConfirmBtn.Click += Confirm; CancelBtn1.Click += Cancel; CancelBtn2.Click += Cancel;
        //点击关闭按钮  
        BtnMin.Click += Cancel;
        BtnClose.Click += Cancel;
        Loaded += (_, _) =>
        {
            this.ToolBar.MouseDown += (_, e) =>
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            };
        };
    }

    /// <summary>
    /// Asks the user to confirm running on the chosen target and returns true only when Confirm
    /// returned true; false or null both give false. Example: TargetType.Group builds the message
    /// from the AboutToRun text, a colon and the SelGroupTx text.
    /// </summary>
    public static bool AboutToPlay(TargetType targetType)
    {
        string play = " ";
        if (targetType == TargetType.Term)
        {
            // FindResource throws if the key is not found, so these keys must exist in the
            // application resources.
            play = Application.Current.FindResource("SelTermTx").ToString();
        }
        else if (targetType == TargetType.Group)
        {
            play = Application.Current.FindResource("SelGroupTx").ToString();
        }
        else
        {
            // Any target other than Term and Group uses the SelAllTx text.
            play = Application.Current.FindResource("SelAllTx").ToString();
        }
        // CancelBtn1 is hidden and given empty text, leaving only an OK and a Cancel button.
        return Confirm(Visibility.Visible, Visibility.Hidden, Visibility.Visible, Application.Current.FindResource("NoticeTx") as string, $"{Application.Current.FindResource("AboutToRun")}:{play}", Application.Current.FindResource("BtnOK") as string, "", Application.Current.FindResource("BtnCancel") as string) == true;
    }

    public enum DialogType
    {
        Exit, Recover, SaveConfig, LogOut, Custom, DelTerm, DelUser, DelGroup, DelAlarm, DelArea, DelTask, Message
    }
    /// <summary>
    /// 自定义确认窗口
    /// </summary>
    public static bool? Confirm(DialogType type,string message=null)
    {
        // The constructor already sets Owner to the main window, and it is set again here;
        // ShowDialog then blocks until a button handler closes the dialog.
        ConfirmDialog dialog = new(type,message);
        dialog.Owner = System.Windows.Application.Current.MainWindow;
        return dialog.ShowDialog();
    }

    /// <summary>
    /// Shorthand for a Message dialog: the DialogTitle title, the given text, and OK and Cancel
    /// buttons.
    /// </summary>
    public static bool? Confirm(string message)
    {
        return Confirm(DialogType.Message, message);
    }

    /// <summary>
    /// 自定义确认窗口
    /// </summary>
    /// <param name="ConfirmBtnVisibility">确认按钮可见性</param>
    /// <param name="cancelBtn1Visibility">取消按钮1可见性</param>
    /// <param name="cancelBtn2Visibility">取消按钮2可见性</param>
    /// <param name="title">窗口视图标题</param>
    /// <param name="message">提示信息</param>
    /// <param name="confirmBtn">确认按钮文本</param>
    /// <param name="cancelBtn1">取消按钮1文本</param>
    /// <param name="cancelBtn2">取消按钮2文本</param>
    /// <param name="fileList">文件列表</param>
    public static bool? Confirm(Visibility ConfirmBtnVisibility, Visibility cancelBtn1Visibility, Visibility cancelBtn2Visibility, string title = null, string message = null, string confirmBtn = null, string cancelBtn1 = null, string cancelBtn2 = null, List<string> fileList = null)
    {
        // This constructor does not set an owner itself, so the assignment below is what keeps the
        // dialog above the main window.
        ConfirmDialog dialog = new(ConfirmBtnVisibility, cancelBtn1Visibility, cancelBtn2Visibility, title, message, confirmBtn, cancelBtn1, cancelBtn2, fileList);
        dialog.Owner = System.Windows.Application.Current.MainWindow;
        return dialog.ShowDialog();
    }

    #endregion

    #region 回调函数
    /// <summary>
    /// 取消按钮点击事件处理
    /// </summary>
    private void Cancel(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult on a window opened with ShowDialog ends the modal loop, and
        // ShowDialog returns this value to the caller.
        DialogResult = false;
        Close();
    }
    /// <summary>
    /// 确认按钮点击事件处理
    /// </summary>
    private void Confirm(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    #endregion
}
