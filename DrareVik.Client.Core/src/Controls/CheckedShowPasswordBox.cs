/*
 * Keeps a PasswordBox and a TextBox that hold the same text, with a check box on the right
 * choosing which one is visible. Edits in either box write the Password property. The property's
 * change callback copies the new value into both boxes, so switching between them never loses
 * text.
 */
using System.Windows;
using System.Windows.Controls;

namespace DrareVik.Client.Core.Controls
{
    /// <summary>A password box with a check box that shows the password as plain text; Password binds two-way.</summary>
    public class CheckedShowPasswordBox : DockPanel
    {
        /// <summary>
        /// The callback turns a bound or set value into the contents of both boxes. A null value
        /// becomes an empty string in the boxes, while Password itself stays null.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(nameof(Password), typeof(string),
            typeof(CheckedShowPasswordBox), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((CheckedShowPasswordBox)d).Show((string)e.NewValue)));

        private readonly PasswordBox hidden = new();
        private readonly TextBox shown = new() { Visibility = Visibility.Collapsed };
        private readonly CheckBox show = new() { VerticalAlignment = VerticalAlignment.Center };

        public CheckedShowPasswordBox()
        {
            SetDock(show, Dock.Right);
            Children.Add(show);
            Children.Add(hidden);
            Children.Add(shown);
            hidden.PasswordChanged += (s, e) => Password = hidden.Password;
            shown.TextChanged += (s, e) => Password = shown.Text;
            show.Checked += (s, e) => Toggle(true);
            show.Unchecked += (s, e) => Toggle(false);
        }

        public string Password
        {
            get => (string)GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        /// <summary>Puts the keyboard focus in the box that is showing.</summary>
        public new bool Focus() => show.IsChecked == true ? shown.Focus() : hidden.Focus();

        private void Show(string password)
        {
            // The inequality checks end the echo between the boxes. Typing "ab" in the hidden box
            // sets Password to "ab", and Show then skips the hidden box and sets the shown one.
            // The shown box's TextChanged writes the same value again, so no further change
            // follows.
            if (hidden.Password != password) hidden.Password = password ?? "";
            if (shown.Text != password) shown.Text = password ?? "";
        }

        private void Toggle(bool plain)
        {
            shown.Visibility = plain ? Visibility.Visible : Visibility.Collapsed;
            hidden.Visibility = plain ? Visibility.Collapsed : Visibility.Visible;
            Focus();
        }
    }
}
