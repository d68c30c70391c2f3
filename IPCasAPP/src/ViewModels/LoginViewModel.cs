/*
 * Drives the login screen. On load it restores saved accounts, lists the machine's active IPv4
 * adapters and starts a background UDP listener. The listener joins a configured multicast group
 * and turns recognised announcements into ServerIP entries in ServerAddr. The chosen or typed
 * address is pushed into BaseGRPC whenever it changes, so the login call targets the current
 * server. LoginCommand runs the gRPC login off the UI thread; on success it swaps the
 * application's main window, stops the listener by cancelling cts and closing the socket, then
 * saves or removes the account. LoadedCommand must run first, since it starts the listener and
 * wires the password box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Mvvm;
using DrareVik.Client.GRPC;
using DrareVik.Client.Database.Entity;
using System.Collections.ObjectModel;
using DrareVik.Client.Database.Service;
using DrareVik.Client.Core.Utils;
using System.Windows.Controls;
using System.Windows;
using System.Net.Sockets;
using System.Net;
using System.Runtime;
using System.Threading;
using DrareVik.Command;
using Prism.Commands;
using System.Windows.Threading;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Server.Core.Utils;
using DrareVik.Server.Core.Objects;
using DrareVik.Client.Core.BaseControl;
using System.Net.NetworkInformation;
using Grpc.Core;
using IPCasAPP.Views;

namespace IPCasAPP.ViewModels {
    public class LoginViewModel : BindableBase {
        /// <summary>
        /// 本地用户名密码
        /// </summary>
        private ILocalSavedUserService userService;
        /// <summary>
        /// 本地IP服务表
        /// </summary>
        private IServerIPService iPService;
        /// <summary>
        /// UDP监听端口
        /// </summary>
        private int listenPort = Convert.ToInt32(ConfigHelper.ReadKey("ListenPort"));
        /// <summary>
        /// UDP组播地址
        /// </summary>
        private string MulticastGroup = ConfigHelper.ReadKey("MulticastGroup");
        /// <summary>
        /// 取消源
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// IP列表
        /// </summary>
        private List<NetworkInfo> networks;
        /// <summary>
        /// 当前监听网卡
        /// </summary>
        private NetworkInfo network;
        /// <summary>
        /// UDP处理
        /// </summary>
        private UdpClient udpClient;
        /// <summary>
        /// 正在加载服务器信息
        /// </summary>
        bool IsLoading;
        #region 定义属性 
        /// <summary>
        /// 保存密码
        /// </summary>
        private bool isSavePassword = false;
        /// <summary>
        /// Both services come from the ServiceLocator, and ServerAddr starts empty and is filled
        /// only by the UDP listener. cts is created once here, so after a successful login cancels
        /// it, the loop in StartUpdateServerIp ends and stays ended for this instance.
        /// </summary>
        public LoginViewModel() {
            userService = ServiceLocator.GetService<ILocalSavedUserService>();
            iPService = ServiceLocator.GetService<IServerIPService>();
            ServerAddr = new ObservableCollection<ServerIP>();
            cts = new CancellationTokenSource();
        }
        /// <summary>
        /// 获取当前运行的非回环，且有效的IPv4网卡信息
        /// </summary>
        /// <returns></returns>
        private List<NetworkInfo> GetNetWorkInfo() {
            List<NetworkInfo> networks = new List<NetworkInfo>();
            NetworkInterface[] interfaceArr = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface networkInterface in interfaceArr) {
                IPInterfaceProperties iPInterfaceProperties = networkInterface.GetIPProperties();
                UnicastIPAddressInformationCollection unicast = iPInterfaceProperties.UnicastAddresses;
                foreach (UnicastIPAddressInformation ip in unicast) {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork) {
                        string address = ip.Address.ToString();
                        if (address != "127.0.0.1") {
                            if (networkInterface.OperationalStatus == OperationalStatus.Up) {
                                NetworkInfo networkInfo = new NetworkInfo();
                                networkInfo.IpAddress = address;
                                networkInfo.Description = networkInterface.Description;
                                networkInfo.IpAdressByte = ip.Address.GetAddressBytes();
                                networks.Add(networkInfo);
                            }
                        }
                    }
                }
            }
            return networks;
        }
        /// <summary>
        /// IP列表
        /// </summary>
        public List<NetworkInfo> Networks {
            get { return networks; }
            set {
                SetProperty(ref networks, value);
            }
        }
        /// <summary>
        /// 当前监听网卡
        /// </summary>
        public NetworkInfo Network {
            get { return network; }
            set {
                SetProperty(ref network, value);
            }
        }


        /// <summary>
        /// 启动时更新广播
        /// </summary>
        private void StartUpdateServerIp() {
            // IsLoading stays true until the receive task has closed the socket, and the login
            // flow polls it to know that the listener has finished.
            IsLoading = true;
            // Default port given to announced servers; a three-byte announcement payload
            // overwrites it.
            int rpcPort = Convert.ToInt32(ConfigHelper.ReadKey("GRPCPort"));

            // If creating the client throws, udpClient keeps its previous value (null on first
            // run) and the task below skips the loop. If only joining the group throws, the socket
            // still listens on the port.
            try {
                udpClient = new UdpClient(listenPort);
                udpClient?.JoinMulticastGroup(IPAddress.Parse(MulticastGroup));
            } catch {
            }
            // Receive overwrites this endpoint with each sender's address, which is how the
            // server's IP is learned.
            IPEndPoint iPEndPoint = new IPEndPoint(IPAddress.Any, listenPort);
            //开启一个线程来接收广播信息
            Task.Run(() => //异步线程
            {
                if (udpClient != null)
                {
                    // Cancellation is only checked between packets. Receive blocks, so the login
                    // flow also closes the socket to make the pending Receive throw, and the catch
                    // below loops back to see the cancelled token.
                    while (!cts.IsCancellationRequested)
                    {
                        byte[] recData = null;
                        try
                        {
                            recData = udpClient.Receive(ref iPEndPoint);
                        }
                        catch
                        {
                            continue;
                        }
                        if (recData == null)
                        {
                        }
                        else if (CommandHandler.IsHPBCP(recData))
                        {
                            string ip = iPEndPoint.Address.ToString();

                            try {
                                // Only a payload length of 3 carries a port: the bytes at indices
                                // 1 and 2 (the range 1..3 excludes 3) go to Convert2bitBack. Any
                                // parsing error leaves rpcPort at the value it already had.
                                int dataLen = CommandHandler.GetDataLen(recData);
                                if (dataLen == 3) {
                                    byte[] data = CommandHandler.GetData(recData);
                                    rpcPort = CommandHandler.Convert2bitBack(data[1..3]);
                                }

                            } catch {
                            }


                            ServerIP serverIP = new DrareVik.Client.Database.Entity.ServerIP();
                            serverIP.IpAddress = iPEndPoint.Address.ToString();
                            serverIP.Port = rpcPort;
                            // online_time records when the server was last heard from, so repeated
                            // announcements refresh it.
                            serverIP.online_time = DateTime.Now;
                            if (serverIP == null) continue;
                            // Servers are matched on address and port together, so the same host
                            // announcing a different port becomes a separate entry.
                            var exist = ServerAddr.FirstOrDefault(S => S.IpAddress == serverIP.IpAddress && S.Port == serverIP.Port);
                            // ServerAddr is bound to the UI, so changes run on the dispatcher. A
                            // known server has its properties refreshed in place through
                            // PropertiesUpdate, and a new one is inserted at index 0 so the newest
                            // appears first.
                            Application.Current.Dispatcher.Invoke(() => {
                                if (exist != null) {
                                    DrareVik.Client.Core.Utils.BeanCopyHelper.PropertiesUpdate(serverIP, ref exist);
                                }
                                else {
                                    ServerAddr.Insert(0, serverIP);
                                }
                            });
                        }
                    }
                }
                // Reached once the token is cancelled, or at once when no client exists. Clearing
                // IsLoading last releases the wait loop in the login task.
                udpClient?.Close();
                udpClient?.Dispose();
                IsLoading = false;
            });
        }

        #region 用户列表
        /// <summary>
        /// 属性，用户列表
        /// </summary>
        private ObservableCollection<LocalSavedUser> users;
        public ObservableCollection<LocalSavedUser> Users {
            get {
                return users;
            }
            set {
                SetProperty(ref users, value);
            }
        }
        #endregion
        #region IP列表
        /// <summary>
        /// 属性，IP列表
        /// </summary>
        private ObservableCollection<ServerIP> serverAddr;
        public ObservableCollection<ServerIP> ServerAddr {
            get {
                return serverAddr;
            }
            set {
                SetProperty(ref serverAddr, value);
            }
        }
        /// <summary>
        /// 属性，选定的地址
        /// </summary>
        private ServerIP _selectedAddr;
        public ServerIP SelectedAddr {
            get { return _selectedAddr; }
            set {
                SetProperty(ref _selectedAddr, value);
            }
        }
        private string _ipAddress;
        /// <summary>
        /// 属性，正则验证IP地址
        /// </summary>
        public string IpAddress {
            get {
                return _ipAddress;
            }
            set {
                SetProperty(ref _ipAddress, value);
                // Every edit to the typed address is pushed straight to BaseGRPC through
                // ExecuteAddrChangeCmd.
                ExecuteAddrChangeCmd();
            }
        }

        #endregion

        #region 登录部分
        /// <summary>
        /// 属性，用户名
        /// </summary>
        private string userName;
        public string UserName {
            get { return userName; }
            set { SetProperty(ref userName, value); }
        }
        /// <summary>
        /// 属性，密码
        /// </summary>
        private string password;
        public string Password {
            get { return password; }
            set { SetProperty(ref password, value); }
        }
        /// <summary>
        /// 属性，记住密码
        /// </summary>
        public bool IsSavePassword {
            get { return isSavePassword; }
            set {
                SetProperty(ref isSavePassword, value);
            }
        }
        /// <summary>
        /// 属性，版本号
        /// </summary>
        public string Version {
            // Read-only and taken from App.Version, so it never raises change notifications.
            get { return App.Version; }
        }
        private DelegateCommand<PasswordBox> loadedCommand;
        /// <summary>
        /// 加载事件
        /// </summary>
        public DelegateCommand<PasswordBox> LoadedCommand =>
            loadedCommand ?? (loadedCommand = new DelegateCommand<PasswordBox>(ExecuteLoadedCommand));

        void ExecuteLoadedCommand(PasswordBox passwordBox) {
            // PasswordBox.Password is not a bindable property in WPF, so the view model listens to
            // PasswordChanged and copies the text into Password itself.
            passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
            Users = new ObservableCollection<LocalSavedUser>();
            // Saved passwords are stored AES-encrypted; if decryption throws, the stored text is
            // used as it is.
            foreach (var user in userService.All()) {
                string Password = user.Password;
                try {
                    //解析失败(旧密码格式)
                    Password = PasswordEncoder.AesDecrypt(user.Password);
                } catch {
                }
                LocalSavedUser local = new LocalSavedUser {
                    Name = user.Name,
                    Password = Password,
                };
                //用户列表在登录界面
                Users.Add(local);
            }
            //获取最后一次登录用户
            int last = Convert.ToInt32(ConfigHelper.ReadKey("LastLogin"));
            if (Users != null && Users.Count > 0) {
                // The box is stored only here, and ExecuteSelectChangeCmd later writes a chosen
                // user's password into it.
                this.passwordBox = passwordBox;
                // LastLogin is an index into Users. For example, with three saved users a value of
                // 1 picks the second user, and a value of 5 falls back to the first.
                if (last < Users.Count) {
                    Password = Users[last].Password;
                    UserName = Users[last].Name;
                }
                else {
                    Password = Users[0].Password;
                    UserName = Users[0].Name;
                }
                // Having any saved user turns the remember-password option on.
                IsSavePassword = true;
                // Writing the box raises PasswordChanged, which sets Password again to the same
                // value.
                passwordBox.Password = password;

            }

            // Selecting the first known server pushes its address and port into BaseGRPC.
            if (ServerAddr.Count > 0) {
                SelectedAddr = ServerAddr[0];
                ExecuteAddrChangeCmd();
            }

            //获取当前运行的非回环，且有效的IPv4网卡信息
            Networks = GetNetWorkInfo();
            // The first active adapter becomes the default Network.
            if (Networks.Count > 0) {
                Network = Networks[0];
            }

            // Listening starts last, after users and adapters are set up.
            StartUpdateServerIp();
        }
        /// <summary>
        /// 退出处理事件
        /// </summary>
        private DelegateCommand unloadedCommand;
        public DelegateCommand UnloadedCommand =>
            unloadedCommand ?? (unloadedCommand = new DelegateCommand(ExecuteUnloadedCommand));

        void ExecuteUnloadedCommand() {
        }
        /// <summary>
        /// 输入密码框输入事件
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e) {
            var box = sender as PasswordBox;
            // Keeps Password in step with what the user types, since the box itself cannot be
            // bound.
            Password = box.Password;
        }

        private PasswordBox passwordBox;

        #endregion

        private DelegateCommand _addrChangeCmd;
        /// <summary>
        /// IP地址下拉框命令
        /// </summary>
        public DelegateCommand AddrChangeCmd =>
            _addrChangeCmd ?? (_addrChangeCmd = new DelegateCommand(ExecuteAddrChangeCmd));

        void ExecuteAddrChangeCmd() {
            // With no list selection, the typed address is used with the configured GRPCPort.
            // Otherwise the selected server's announced port is used, converted to text because
            // SetPort takes a string.
            if (SelectedAddr == null) {
                // 手动输入的地址, 使用配置的GRPC端口
                BaseGRPC.SetIP(IpAddress);
                BaseGRPC.SetPort(ConfigHelper.ReadKey("GRPCPort"));
                return;
            }
            BaseGRPC.SetIP(SelectedAddr.IpAddress);
            BaseGRPC.SetPort(SelectedAddr.Port.ToString());
        }

        private DelegateCommand<ComboBox> selectChangeCmd;
        /// <summary>
        /// 下拉框命令
        /// </summary>
        public DelegateCommand<ComboBox> SelectChangeCmd =>
            selectChangeCmd ?? (selectChangeCmd = new DelegateCommand<ComboBox>(ExecuteSelectChangeCmd));

        void ExecuteSelectChangeCmd(ComboBox comboBox) {
            // A saved user's name and password are copied into the properties and the box, and its
            // index is stored as LastLogin for the next start. No match, such as a name not in the
            // list, turns off saving the password.
            LocalSavedUser selected = comboBox.SelectedItem as LocalSavedUser;
            if (selected != null) {
                Password = selected.Password;
                UserName = selected.Name;
                passwordBox.Password = selected.Password;
                ConfigHelper.SetKey("LastLogin", Users.IndexOf(selected).ToString());
            }
            else {
                IsSavePassword = false;
            }
        }

        /// <summary>
        /// 载入数据提示
        /// </summary>
        private Visibility _loadingUi = Visibility.Hidden;
        public Visibility LoadingUi {
            get { return _loadingUi; }
            set {
                SetProperty(ref _loadingUi, value);
            }
        }
        /// <summary>
        /// 登录命令
        /// </summary>
        private DelegateCommand loginCommand;
        /// <summary>
        /// Stops a second login task from starting while one is still running; the task clears it
        /// on each of its exit paths.
        /// </summary>
        bool loading = false;//防止频繁重复登录
        public DelegateCommand LoginCommand =>
            loginCommand ?? (loginCommand = new DelegateCommand(ExecuteLoginCommand));

        void ExecuteLoginCommand() {
            // Validation checks only the typed IpAddress and the user name. Each failure hides the
            // loading overlay and shows a message before any network call is made.
            LoadingUi = Visibility.Visible;
            if (string.IsNullOrWhiteSpace(IpAddress)) {
                LoadingUi = Visibility.Hidden;
                Message("请选择或者输入服务器IP地址。");
            }
            else if (string.IsNullOrWhiteSpace(UserName)) {
                LoadingUi = Visibility.Hidden;
                Message("enteruser");
            }
            else {
                // A null password is sent as an empty string.
                if (Password == null) Password = "";
                bool canLogin = false;
                ILoginInfoService loginInfoService = ServiceLocator.GetService<ILoginInfoService>();
                // The flag is checked and set on the UI thread before the task starts, so a second
                // click while a login is in flight returns here.
                if (loading) return;
                loading = true;
                Task.Run(async () => {
                    try {
                        canLogin = await loginInfoService.Login(UserName, Password);
                    }
                    catch (RpcException re) {
                        // Only an Unavailable status shows the connection message; any
                        // RpcException ends the attempt and clears the flag.
                        if(re.StatusCode == StatusCode.Unavailable) {
                            Application.Current.Dispatcher.Invoke(() => {
                                    Message("connetfail");
                                });
                        }
                        LoadingUi = Visibility.Hidden;
                        loading = false;
                        return;
                    }
                    
                    // A call that completes but returns false means the credentials were refused.
                    if (!canLogin) {
                        LoadingUi = Visibility.Hidden;
                        Application.Current.Dispatcher.Invoke(() => {
                            Message("loginfail");
                        });
                        loading = false;
                        return;
                    }

                    Window LoginView = null;
                    // Dispatcher.Invoke with an async lambda returns that lambda's Task. Awaiting
                    // it waits until MemoryDataService.Login finishes and the main window is
                    // shown, and only then is the listener stopped.
                    await Application.Current.Dispatcher.Invoke(async () => {
                        await ServiceLocator.GetService<MemoryDataService>().Login();
                        // The current MainWindow is still the login window here. It is hidden now
                        // and closed only after the listener has stopped.
                        LoginView = Application.Current.MainWindow;
                        MainWindow mainWindow = ServiceLocator.GetService<MainWindow>();
                        Application.Current.MainWindow = mainWindow;
                        mainWindow.Show();
                        LoginView.Hide();
                    });

                    // 停止接受数据
                    cts.Cancel();
                    udpClient?.Close();
                    // Polls every millisecond until the receive task clears IsLoading.
                    while (IsLoading) {
                        await Task.Delay(1);
                    }
                    loading = false;
                    Application.Current.Dispatcher.Invoke(() => {
                        //登入成功后关闭登录窗口
                        LoginView?.Close();
                    });
                    // When the option is set, the AES-encrypted password is stored under the user
                    // name; otherwise any saved entry for that name is deleted.
                    if (IsSavePassword) {
                        userService.SaveOrUpdate(UserName,PasswordEncoder .AesEncrypt (Password));
                    }
                    else {
                        userService.Delete(UserName);
                    }
                });

            }
        }

        /// <summary>
        /// Does the same window swap as the successful login path: the MainWindow from the
        /// ServiceLocator is shown and the current main window is hidden.
        /// </summary>
        private void LoginOK() {
            Window LoginView = Application.Current.MainWindow;
            MainWindow mainWindow = ServiceLocator.GetService<MainWindow>();
            Application.Current.MainWindow = mainWindow;
            mainWindow.Show();
            LoginView.Hide();
        }

        /// <summary>
        /// Known keys map to localized resource strings (EnterUser, ConnetFail, LoginFail), and any
        /// other text is shown as it is. All of them use a single-button dialog titled by
        /// DialogTitle.
        /// </summary>
        private void Message(string message) {
            if (message == "enteruser") {
                ConfirmDialog.Confirm(Visibility.Hidden, Visibility.Hidden, Visibility.Visible, Application.Current.FindResource("DialogTitle") as string, Application.Current.FindResource("EnterUser") as string, null, null, Application.Current.FindResource("BtnOK") as string);
            }
            else if (message == "connetfail") {
                ConfirmDialog.Confirm(Visibility.Hidden, Visibility.Hidden, Visibility.Visible, Application.Current.FindResource("DialogTitle") as string, Application.Current.FindResource("ConnetFail") as string, null, null, Application.Current.FindResource("BtnOK") as string);
            }
            else if (message == "loginfail") {
                ConfirmDialog.Confirm(Visibility.Hidden, Visibility.Hidden, Visibility.Visible, Application.Current.FindResource("DialogTitle") as string, Application.Current.FindResource("LoginFail") as string, null, null, Application.Current.FindResource("BtnOK") as string);
            }
            else {
                ConfirmDialog.Confirm(Visibility.Hidden, Visibility.Hidden, Visibility.Visible, Application.Current.FindResource("DialogTitle") as string, message, null, null, Application.Current.FindResource("BtnOK") as string);
            }
        }
        #endregion
    }
}
