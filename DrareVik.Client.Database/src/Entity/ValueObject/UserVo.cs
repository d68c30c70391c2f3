/*
 * Holds a name and password for binding; setting either one raises a change notification, so a
 * view bound to it updates.
 */
using Prism.Mvvm;

namespace DrareVik.Client.Database.Entity.ValueObject
{
    public class UserVo:BindableBase
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        private string password;
        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }
    }
}
