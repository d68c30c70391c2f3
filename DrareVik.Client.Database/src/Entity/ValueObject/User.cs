/*
 * Holds a user's name, password, level and id as plain properties that raise no change
 * notifications.
 */
using Prism.Mvvm;

namespace DrareVik.Client.Database.Entity.ValueObject
{
    public class User : BindableBase
    {
        public string Name { get; set; }

        public string Password { get; set; }

        public int Level { get; set; }

        public int Id { get; set; }
    }
}
