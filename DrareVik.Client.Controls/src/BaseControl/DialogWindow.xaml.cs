/*
 * Window that Prism uses to host dialogs: it stays off the taskbar, holds the dialog's result, and
 * measures itself again once its native source exists.
 */
using Prism.Services.Dialogs;
using DrareVik.Client.Core.BaseControl;
using System;
using System.Windows;
using System.Windows.Shell;

namespace DrareVik.Client.Controls.BaseControl
{
    public partial class DialogWindow : NotifyWindow, IDialogWindow
    {
        public DialogWindow()
        {
            ShowInTaskbar = false;
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // A window sized to its content under custom chrome gets a fresh measure pass once the
            // source is ready.
            if (this.SizeToContent == SizeToContent.WidthAndHeight
               && WindowChrome.GetWindowChrome(this) != null)
            {
                this.InvalidateMeasure();
            }
        }

        public IDialogResult? Result { get; set; }
    }
}
