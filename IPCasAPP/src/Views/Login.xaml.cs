/*
 * Code-behind for the login window. The constructor resolves LoginViewModel from the container,
 * makes it the DataContext and forwards load, unload, user-name and server-address events to its
 * commands. The public methods are called from outside to read the server address, to show
 * localized dialogs, or, through LoginOK, to replace this window with the main window.
 */
#pragma warning disable CS0436 // Type conflicts with imported type
using System.Windows;
using Prism.Ioc;
using DrareVik.Client.Core.BaseControl;
using System.Reflection;
using Prism.Regions;
using DrareVik.Client.Core;
using DrareVik.Client.Database;
using IPCasAPP.ViewModels;

namespace IPCasAPP.Views
{
    /// <summary>
    /// Login.xaml 的交互逻辑
    /// </summary>
    public partial class Login : Window
    {
        private readonly IContainerProvider containerProvider;


        public Login(IContainerProvider containerProvider)
        {
            InitializeComponent();

            // The window's view model, and the events its commands answer.
            var viewModel = containerProvider.Resolve<LoginViewModel>();
            DataContext = viewModel;
            // The password control itself is passed to the command, since a PasswordBox's password
            // is not a bindable property.
            Loaded += (s, e) => viewModel.LoadedCommand.Execute(passwordBox);
            Unloaded += (s, e) => viewModel.UnloadedCommand.Execute();
            ComboBoxUserName.SelectionChanged += (s, e) => viewModel.SelectChangeCmd.Execute(ComboBoxUserName);
            ServerIP.SelectionChanged += (s, e) => viewModel.AddrChangeCmd.Execute();

            this.Loaded += (s, e) =>
            {
                _backgroud.MouseDown += (sender, args) =>
                {
                    // DragMove throws unless the left button is down, hence the check; dragging
                    // the _backgroud element moves the whole window.
                    if (args.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                    {
                        this.DragMove();
                    }
                };
            };
            
            // Kept for LoginOK, which resolves MainWindow from it.
            this.containerProvider = containerProvider;
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            var result = DrareVik.Client.Core.BaseControl.ConfirmDialog.Confirm(type: DrareVik.Client.Core.BaseControl.ConfirmDialog.DialogType.Exit);
            // Only an explicit true from the dialog exits; false or null leaves the window open.
            if (result != true) return;

            Application.Current.Shutdown();
        }

        private void BtnConf_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            

        }

        private void TextBoxPassWord_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            


        }

        public void LoginOK()
        {
            // Invoke marshals onto the UI thread, so callers on background threads can use this.
            // The new window is made main and shown before Close, so a window is still open when
            // Login closes and the single-instance callback in App now targets it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                MainWindow mainWindow = containerProvider.Resolve<MainWindow>();
                Application.Current.MainWindow = mainWindow;
                mainWindow.Show();
                Close();
            });
        }

        public string GetServerIp()
        {
            // The field's current text is returned as typed or selected, without validation.
            return ServerIP.Text;
        }

        public void IsNoServerSense()
        {
            // Shows the NoSerTx message with a single BtnOK button; the dialog result is ignored.
            ConfirmDialog.Confirm(Visibility.Hidden, Visibility.Visible, Visibility.Hidden, Application.Current.FindResource("DialogTitle") as string
                , Application.Current.FindResource("NoSerTx") as string, "", Application.Current.FindResource("BtnOK") as string, "", null);
        }

        public void Message(string message)
        {
            // The keys enteruser, connetfail and loginfail, matched case-sensitively, choose
            // localized texts; any other string is shown verbatim. Every branch shows a single
            // BtnOK button.
            if(message == "enteruser")
            {
                ConfirmDialog.Confirm(Visibility.Hidden, cancelBtn1Visibility: Visibility.Hidden, cancelBtn2Visibility: Visibility.Visible, title: Application.Current.FindResource("DialogTitle") as string
               , message: Application.Current.FindResource("EnterUser") as string, cancelBtn2: Application.Current.FindResource("BtnOK") as string);

            }else if (message == "connetfail")
            {
                ConfirmDialog.Confirm(Visibility.Hidden, cancelBtn1Visibility: Visibility.Hidden, cancelBtn2Visibility: Visibility.Visible, title: Application.Current.FindResource("DialogTitle") as string
               , message: Application.Current.FindResource("ConnetFail") as string, cancelBtn2: Application.Current.FindResource("BtnOK") as string);

            }else if (message == "loginfail")
            {
                ConfirmDialog.Confirm(Visibility.Hidden, cancelBtn1Visibility: Visibility.Hidden, cancelBtn2Visibility: Visibility.Visible, title: Application.Current.FindResource("DialogTitle") as string
                 , message: Application.Current.FindResource("LoginFail") as string, cancelBtn2: Application.Current.FindResource("BtnOK") as string);
            }
            else
            {
                ConfirmDialog.Confirm(Visibility.Hidden, cancelBtn1Visibility: Visibility.Hidden, cancelBtn2Visibility: Visibility.Visible, title: Application.Current.FindResource("DialogTitle") as string
                , message: message, cancelBtn2: Application.Current.FindResource("BtnOK") as string);
            }
        }
    }
}
