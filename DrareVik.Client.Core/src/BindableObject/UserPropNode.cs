/*
 * Wraps a protobuf UserProp for binding, reading Id and Name through it and writing Account and
 * Password straight into it. Each of the three commands sets Tag and passes the node to
 * ConfigDelegate, so one handler can tell the actions apart by Tag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareVik.Protobuf;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DrareVik.Client.Core.BindableObject
{
    //用户节点
    public partial class UserPropNode : ObservableObject
    {
        /// <summary>
        /// Replacing UserProp also raises change notifications for Id and Name, which read from it.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Id))]
        [NotifyPropertyChangedFor(nameof(Name))]
        private UserProp userProp;

        public UserPropNode(UserProp userProp)
        {
            this.userProp = userProp;
        }

        public int Id => UserProp.Id;

        public string Name => UserProp.Name;

        /// <summary>
        /// These setters change the wrapped object in place and notify only for their own property.
        /// </summary>
        public string Account { get => UserProp.Account; set { UserProp.Account = value; OnPropertyChanged(nameof(Account)); } }
        public string Password { get => UserProp.Password; set { UserProp.Password = value; OnPropertyChanged(nameof(Password)); } }


        [ObservableProperty]
        private bool isChecked;

        [ObservableProperty]
        private bool isAdmin;

        public string Tag;
        //用户配置
        public Action<UserPropNode> ConfigDelegate;
        [RelayCommand]
        private void DeleteUser()
        {
            Tag = "delete";
            ConfigDelegate?.Invoke(this);
        }
        [RelayCommand]
        private void TermConfig()
        {
            Tag = "term";
            ConfigDelegate?.Invoke(this);
        }
        [RelayCommand]
        private void EditPass()
        {
            Tag = "edit";
            ConfigDelegate?.Invoke(this);
        }
    }
}
