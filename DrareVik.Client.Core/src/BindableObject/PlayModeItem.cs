/*
 * Describes one play-mode button per PlayMode value, with its icon paths, localized name, text
 * width, and the visibility and colour state that its hover commands switch between. The
 * constructor runs SetIcon, which fills icons, name and width from application resources. It then
 * subscribes SetTitle to LanguageChangeEvent, which refreshes only the name and width. IsSelected
 * is a plain field read by the hover handlers, so setting it changes no visuals until the next
 * mouse enter or leave.
 */
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using DrareVik.Client.Core.Utils;
using DrareVik.Protobuf;
using System;
using System.Collections.Generic;
using System.Windows;

namespace DrareVik.Client.Core.BindableObject
{
    public class PlayModeItem : BindableBase
    {
        private int width = 0;
        /// <summary>
        /// Enum.GetValues returns the values sorted by their underlying value, so the list follows
        /// that order. Each new item adds another language-change subscription.
        /// </summary>
        public static List<PlayModeItem> CreatePlayModeItems()
        {
            List<PlayModeItem> items = new List<PlayModeItem>();

            PlayMode[] playModes = Enum.GetValues<PlayMode>();
            foreach (var playMode in playModes)
            {
                items.Add(new PlayModeItem(playMode));
            }
            return items;
        }

        /// <summary>
        /// This is a public field with no change notification; the view sees it only through the
        /// hover commands.
        /// </summary>
        public bool IsSelected = false;

        public PlayModeItem(PlayMode playMode)
        {
            PlayMode = playMode;
            SetIcon();
            ServiceLocator.GetService<Prism.Events.IEventAggregator>().GetEvent<LanguageChangeEvent>().Subscribe(SetTitle);
        }


        /// <summary>
        /// Updates only the name and width, leaving the icon paths as SetIcon set them. A PlayMode
        /// outside the five listed keeps its old ModeName.
        /// </summary>
        private void SetTitle()
        {
            if (PlayMode == PlayMode.InOrder)
            {
                ModeName = GetResource("PlayInOrder");
            }
            else if (PlayMode == PlayMode.CycleTx)
            {
                ModeName = GetResource("CycleTx");
            }
            else if (PlayMode == PlayMode.RanPlayTx)
            {
                ModeName = GetResource("RanPlayTx");
            }
            else if (PlayMode == PlayMode.SingleCycle)
            {
                ModeName = GetResource("SingleCycle");
            }
            else if (PlayMode == PlayMode.SingleTx)
            {
                ModeName = GetResource("SingleTx");
            }

            // This is an exact, case-sensitive match. For "zh-CN" Width becomes 55, and for any
            // other value, e.g. "en-US", it becomes 80, whereas SetIcon uses 70 and 95.
            if (XamlLanguageConfigHelper.language == "zh-CN")
            {
                Width = 55;
            }
            else
            {
                Width = 80;
            }
        }

        public int Width
        {
            get => width;set=>SetProperty(ref width,value);
        }

        // 配置图片地址
        private void SetIcon()
        {
            // Each mode reads three icon keys (normal, on, over) plus its name key. Every value
            // goes through GetResource, so a missing key gives an empty path or name.
            if (PlayMode == PlayMode.InOrder)
            {
                ModeIcon = GetResource("InOrderIcon");
                ModeIconOn = GetResource("InOrderOnIcon");
                ModeIconOver = GetResource("InOrderOverIcon");
                ModeName = GetResource("PlayInOrder");
            }
            else if (PlayMode == PlayMode.CycleTx)
            {
                ModeIcon = GetResource("CycleIcon");
                ModeIconOn = GetResource("CycleOnIcon");
                ModeIconOver = GetResource("CycleOverIcon");
                ModeName = GetResource("CycleTx");
            }
            else if (PlayMode == PlayMode.RanPlayTx)
            {
                ModeIcon = GetResource("RamdonIcon");
                ModeIconOn = GetResource("RamdonOnIcon");
                ModeIconOver = GetResource("RamdonOverIcon");
                ModeName = GetResource("RanPlayTx");
            }
            else if (PlayMode == PlayMode.SingleCycle)
            {
                ModeIcon = GetResource("SingleCycleIcon");
                ModeIconOn = GetResource("SingleCycleOnIcon");
                ModeIconOver = GetResource("SingleCycleOverIcon");
                ModeName = GetResource("SingleCycle");
            }
            else if (PlayMode == PlayMode.SingleTx)
            {
                ModeIcon = GetResource("SingleIcon");
                ModeIconOn = GetResource("SingleOnIcon");
                ModeIconOver = GetResource("SingleOverIcon");
                ModeName = GetResource("SingleTx");
            }
            if (XamlLanguageConfigHelper.language == "zh-CN")
            {
                Width = 70;
            }
            else
            {
                Width = 95;
            }
        }

        /// <summary>
        /// Looks a key up in Application.Current.Resources and formats the entry as a string. A
        /// null entry becomes an empty string through interpolation, and any exception in the
        /// lookup also returns an empty string.
        /// </summary>
        public static string GetResource(string Key)
        {

            var resource = Application.Current.Resources;
            try
            {
                return $"{resource[Key]}";
            }
            catch
            {
                return "";
            }
        }

        private PlayMode _PlayMode;
        private string modeIcon;
        private string modeIconOver;
        private string modeIconOn;
        private string modeName;
        public PlayMode PlayMode { get => _PlayMode; set => SetProperty(ref _PlayMode, value); }

        public string ModeIcon { get => modeIcon; set => SetProperty(ref modeIcon, value); }

        public string ModeIconOver { get => modeIconOver; set => SetProperty(ref modeIconOver, value); }

        public string ModeIconOn { get => modeIconOn; set => SetProperty(ref modeIconOn, value); }

        public string ModeName { get => modeName; set => SetProperty(ref modeName, value); }

        /// <summary>
        /// After any hover command exactly one of the three icon visibilities is Visible; at first
        /// it is the normal icon.
        /// </summary>
        private Visibility _playModeIconVisibility = Visibility.Visible;
        private Visibility _playModeOverIconVisibility = Visibility.Collapsed;
        private Visibility _playModeOnIconVisibility = Visibility.Collapsed;

        public Visibility PlayModeIconVisibility { get => _playModeIconVisibility; set => SetProperty(ref _playModeIconVisibility, value); }

        public Visibility PlayModeOverIconVisibility { get => _playModeOverIconVisibility; set => SetProperty(ref _playModeOverIconVisibility, value); }

        public Visibility PlayModeOnIconVisibility { get => _playModeOnIconVisibility; set => SetProperty(ref _playModeOnIconVisibility, value); }


        /// <summary>
        /// Defaults to grey; hovering turns it #FFA887 for an unselected item and #EA5B24 for a
        /// selected one.
        /// </summary>
        private string _modeNameColor = "#CFCFCF";

        public string ModeNameColor { get => _modeNameColor; set => SetProperty(ref _modeNameColor, value); }


        private DelegateCommand _mouseEnterCmd;
        public DelegateCommand MouseEnterCmd => _mouseEnterCmd ??= new DelegateCommand(ExecuteMouseEnterCmd);

        /// <summary>
        /// An unselected item switches to the over icon and lighter orange text. A selected item
        /// shows the on icon, so hovering a selected item looks the same as leaving it.
        /// </summary>
        void ExecuteMouseEnterCmd()
        {
            if (!IsSelected)
            {
                PlayModeIconVisibility = Visibility.Collapsed;
                PlayModeOnIconVisibility = Visibility.Collapsed;
                PlayModeOverIconVisibility = Visibility.Visible;
                ModeNameColor = "#FFA887";
            }
            else
            {
                PlayModeIconVisibility = Visibility.Collapsed;
                PlayModeOverIconVisibility = Visibility.Collapsed;
                PlayModeOnIconVisibility = Visibility.Visible;
                ModeNameColor = "#EA5B24";
            }
        }


        private DelegateCommand _mouseLeaveCmd;
        public DelegateCommand MouseLeaveCmd => _mouseLeaveCmd ??= new DelegateCommand(ExecuteMouseLeaveCmd);

        void ExecuteMouseLeaveCmd()
        {
            // Leaving an unselected item restores the initial icon and grey, while a selected item
            // keeps the on icon and #EA5B24. This is how a selection set through IsSelected
            // becomes visible.
            if (!IsSelected)
            {
                PlayModeIconVisibility = Visibility.Visible;
                PlayModeOnIconVisibility = Visibility.Collapsed;
                PlayModeOverIconVisibility = Visibility.Collapsed;
                ModeNameColor = "#CFCFCF";
            }
            else
            {
                PlayModeIconVisibility = Visibility.Collapsed;
                PlayModeOverIconVisibility = Visibility.Collapsed;
                PlayModeOnIconVisibility = Visibility.Visible;
                ModeNameColor = "#EA5B24";
            }
        }
    }
}
