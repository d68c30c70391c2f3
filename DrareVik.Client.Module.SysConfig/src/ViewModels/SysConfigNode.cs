/*
 * Wraps one Protobuf.SysConfig setting, or a group of such nodes, for a settings view. The
 * setting's Comment JSON is parsed into metadata that drives the type flags, limits, title and the
 * Auto and Admin rules. Changing Value on an Auto setting runs AutoSave, which may ask for admin
 * confirmation and then calls SaveDelegate, rolling back through ResetValue on refusal or failure.
 * The Save command sends a group to SaveList, which checks for duplicate priorities and then calls
 * SaveListDelegate, and sends a single node to SaveSingle. The three delegates are public fields,
 * so they are still null while the constructor runs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Services.Dialogs;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.DataEntitys;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Controls.Views;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace DrareVik.Client.Module.SysConfig.ViewModels
{
    [ObservableObject]
    public partial class SysConfigNode
    {
        /// <summary>
        /// Used only by SaveSingle, for string settings that have a Pattern; its result decides
        /// whether the error dialog is shown.
        /// </summary>
        public Func<SysConfigNode, Task<bool>> SaveMediaPath;
        [ObservableProperty]
        private ObservableCollection<SysConfigNode> configGroup;
        [ObservableProperty]
        private bool isGroup = false;

        /// <summary>
        /// Name reads SysConfig.Name, so replacing SysConfig also raises a change for Name.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Name))]
        private Protobuf.SysConfig sysConfig;

        [ObservableProperty]
        private string title;

        public SysConfigNode(Protobuf.SysConfig sysConfig)
        {
            SysConfig = sysConfig;
            // Comment must be parsed first, because SetTitle, Auto, IsList and List all read it.
            Comment = Newtonsoft.Json.JsonConvert.DeserializeObject<SysConfigComment>(SysConfig.Comment);
            SetTitle();
            // For an Auto setting this runs AutoSave, which only records oldValue, because
            // SaveDelegate is not yet assigned.
            Value = SysConfig.Value;
            if (IsList == true)
            {
                // IndexOf gives -1 when the stored value is not in the list, and 0 is used only
                // when List is null; with List ["a","b"], "b" gives 1 and "c" gives -1.
                SelectedIndex = List?.IndexOf(SysConfig.Value) ?? 0;
            }
        }

        /// <summary>
        /// SysConfig and Comment stay null here, so Name, Title and the type flags are null; Save
        /// and Reset check IsGroup or the "group" parameter instead.
        /// </summary>
        public SysConfigNode(params SysConfigNode[] sysConfigNodes)
        {
            IsGroup = true;
            ConfigGroup = new ObservableCollection<SysConfigNode>();
            ConfigGroup.AddRange(sysConfigNodes);
        }

        public string Name => SysConfig?.Name;

        private string _value;

        public string Value
        {
            get => _value;
            set
            {
                // SetProperty returns false when the value is unchanged, so assigning the same
                // value again saves nothing.
                if (SetProperty(ref _value, value))
                {
                    // When Auto is null or false, the change waits for the Save command.
                    if (Auto != true) return;
                    AutoSave();
                }
            }
        }

        private string oldValue;

        private void AutoSave()
        {
            // Captured before SaveValue overwrites SysConfig.Value, so ResetValue can restore it.
            oldValue = SysConfig.Value;
            if (SaveDelegate == null) return;
            // The admin prompt is skipped while a debugger is attached.
            if (Admin == true && !Debugger.IsAttached)
            {
                var result = CheckAdmin();
                if (result == null || result.Result != ButtonResult.Yes)
                {
                    ResetValue();
                    return;
                }

                SaveValue();
            }
            else
            {
                SaveValue();
            }
        }

        // Kept apart so that AutoSave itself names no window type: a setting with Auto runs it as it is built.
        private static IDialogResult CheckAdmin() => UserCheck.CheckAdmin();


        public Func<SysConfigNode, Task<bool>> SaveDelegate;

        /// <summary>
        /// Copies Value into SysConfig before calling the delegate; a false result, or a null
        /// delegate, restores the old value.
        /// </summary>
        private async void SaveValue()
        {
            oldValue = SysConfig.Value;
            SysConfig.Value = Value;
            if (SaveDelegate != null && await SaveDelegate?.Invoke(this)) return;
            // 重置为原值
            ResetValue();
        }
        public Func<IList<SysConfigNode>, Task<bool>> SaveListDelegate;

        #region 命令

        [RelayCommand]
        private async Task Save()
        {
            if (IsGroup)
            {
                //  所有的值都设置到对应的sysconfig中
                await SaveList();
                return;
            }

            await SaveSingle();
        }

        private async Task SaveSingle()
        {
            // 用户手动设置这些值的时，需要看看管理员权限
            if (SysConfig.Value.Equals(Value.ToString())) return;
            // Reached only when Value differs from the stored value.
            if (Admin == true)
            {
                var result = UserCheck.CheckAdmin();
                if (result == null || result.Result != ButtonResult.Yes)
                {
                    return;
                }
            }

            // This path saves through SaveMediaPath instead of SaveDelegate, and on failure it
            // only shows the dialog without calling ResetValue.
            if (Comment.Type.Equals("string") && !string.IsNullOrWhiteSpace(Comment?.Pattern))
            {
                if (!System.Text.RegularExpressions.Regex.IsMatch(Value, Comment.Pattern))
                {
                    ConfirmDialog.Confirm("输入不符合规则！保存失败。");
                    return;
                }

                SysConfig.Value = Value;
                var success = await SaveMediaPath?.Invoke(this);
                if (!success) ConfirmDialog.Confirm("输入不符合规则！保存失败。");

                return;
            }

            SaveValue();
        }

        private async Task SaveList()
        {
            // Every member needs a numeric Max; values must lie in 0..max or the array index throws.
            int max = ConfigGroup.Select(c => int.Parse(c.Max)).Max();
            // Counts how often each priority occurs; with Max values "3" and "5" the array has
            // length 6, and two members with value "2" push values[2] to 2, which stops the save.
            int[] values = new int[max + 1];
            foreach (var item in ConfigGroup)
            {
                int index = int.Parse(item.Value);
                values[index]++;
                if (values[index] > 1)
                {
                    ConfirmDialog.Confirm(System.Windows.Application.Current.FindResource("PriorityHaveSameValue").ToString());
                    // 存在相同的优先级 不保存
                    return;
                }
            }

            // Values are written into SysConfig only after the whole group passes the check.
            foreach (var item in ConfigGroup)
            {
                item.SysConfig.Value = item.Value;
            }
            this.SaveListDelegate?.Invoke(ConfigGroup);
        }

        private async void ResetValue()
        {
            await Task.Delay(100);
            // Writes the field directly so the Value setter, and with it AutoSave, does not run
            // again, then raises the change by hand after the 100 ms delay.
            _value = oldValue;
            OnPropertyChanged(nameof(Value));
            SelectedIndex = List?.IndexOf(oldValue) ?? 0;
            SysConfig.Value = oldValue;
        }

        [ObservableProperty]
        private int selectedIndex;

        [RelayCommand]
        private void Reset(string param)
        {
            // Only the "group" parameter has an effect; any other string does nothing.
            if (string.IsNullOrEmpty(param)) return;
            if (param.Equals("group"))
            {
                bool requestSave = false;
                // 设置value的值
                foreach (var item in ConfigGroup)
                {
                    if (item.Value != item.Comment.Default)
                    {
                        // Going through the setter may start AutoSave for an Auto member.
                        item.Value = item.Comment.Default;
                    }
                    // A save is requested only when some stored value differs from its default.
                    if (item.SysConfig.Value != item.Comment.Default)
                    {
                        item.SysConfig.Value = item.Comment.Default;
                        requestSave = true;
                    }
                }
                if (requestSave) this.SaveListDelegate?.Invoke(ConfigGroup);
                return;
            }
        }

        #endregion

        #region 属性

        public bool? IsBool => Comment?.Type.Equals("bool");

        public bool? IsString => Comment?.Type.Equals("string");

        public bool? IsList => Comment?.Type.Equals("list");

        public List<string> List => Comment?.List;

        public bool? IsInt => Comment?.Type.Equals("int");

        /// <summary>
        /// False for bool and list settings, and true otherwise, including when Comment is null.
        /// </summary>
        public bool? IsAutoSave => IsBool == true || IsList == true ? false : true;

        public string Min => Comment?.Min;

        public string Max => Comment?.Max;

        public string Group => Comment?.Group;

        public bool? Admin => Comment?.Admin;

        public bool? Super => Comment?.Super;

        public bool? Auto => Comment?.Auto;

        public string Pattern => Comment?.Pattern;

        public int Index => Comment?.Index ?? 0;

        private SysConfigComment Comment;

        /// <summary>
        /// Reads the current language on each call, so calling it again refreshes Title.
        /// </summary>
        public void SetTitle()
        {
            var language = XamlLanguageConfigHelper.language;
            Title = Comment?.Title[language];
        }

        #endregion
    }
}
