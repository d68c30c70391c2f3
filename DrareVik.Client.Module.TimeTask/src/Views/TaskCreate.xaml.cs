/*
 * Modal window for creating or editing a timed task. It attaches itself to the application's main
 * window and stays out of the taskbar. On each Loaded event it passes itself to its view model's
 * LoadedCommand and lets the menu bar drag the window. EditTask opens it and reports whether it
 * was accepted.
 */
using Prism.Ioc;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.Utils;
using DrareVik.Protobuf;
using DrareVik.Client.GRPC;
using Google.Protobuf.WellKnownTypes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DrareVik.Client.Module.TimeTask.Views
{
    public partial class TaskCreate : Window
    {
        public static bool EditTask()
        {
            var diag = new TaskCreate();
            // ShowDialog returns a nullable bool, so only an explicit true counts as accepted;
            // closing without a true DialogResult yields false.
            return diag.ShowDialog() == true;
        }
        public TimeSetting TaskTime { get; set; }
        public TaskCreate()
        {
            InitializeComponent();
            Owner = System.Windows.Application.Current.MainWindow;
            ShowInTaskbar = false;
            // If DataContext is not a TaskCreateViewModel, the null-conditional skips the command.
            Loaded += delegate
            {
                (DataContext as ViewModels.TaskCreateViewModel)?.LoadedCommand.Execute(this);
                MenuBar.MouseDown += delegate (object? sender, MouseButtonEventArgs e)
                {
                    // DragMove throws unless the left button is down, hence the check.
                    if (e.LeftButton == MouseButtonState.Pressed)
                        DragMove();
                };
            };
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            // Selecting all on focus lets a typed value replace the old one.
            tb.SelectAll();
        }
    }
}
