/*
 * Code-behind for a menu control that handles logout, exit, interface language and a user-picked
 * colour theme, and repaints menu items as the mouse moves over them and as their submenus open
 * and close. The theme is held in two static brushes, OverMenuColor and MainMenuColor. They are
 * loaded from configuration when the control is built, replaced when a colour is picked, and read
 * by the mouse and submenu handlers. A picked colour is also passed to OnColorSelect and written
 * back to configuration, so InitTheme restores it later.
 */
using IPCasAPP.Views;
using Prism.Ioc;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.Utils;
using Application = System.Windows.Application;
using ColorDialog = System.Windows.Forms.ColorDialog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace IPCasAPP.Controls;
/// <summary>
/// MenuBar.xaml 的交互逻辑
/// </summary>
public partial class MenuBar : UserControl
{
    public Action<Color, Color> OnColorSelect;
    private readonly IContainerProvider containerProvider;
    public MenuBar(IContainerProvider containerProvider)
    {
        InitializeComponent();
        InitTheme();
        this.containerProvider = containerProvider;
    }
    private void Logout_Click(object sender, RoutedEventArgs e)
    {
        var win = Window.GetWindow(this);
        var result = ConfirmDialog.Confirm(ConfirmDialog.DialogType.LogOut);
        if (result != true) return;
        // The window is captured before the dialog so it can be closed after a new Login window is
        // resolved from the container and shown; its owner, if there is one, is closed as well.
        containerProvider.Resolve<Login>().Show();
        win.Close();
        win.Owner?.Close();
    }
    private void Exit_Click(object sender, RoutedEventArgs e)
    { 
        var result = ConfirmDialog.Confirm(ConfirmDialog.DialogType.Exit);
        if (result != true) return;
        Application.Current.Shutdown();
    }

    private void Chinese_Click(object sender, RoutedEventArgs e)
    {
        XamlLanguageConfigHelper.SetLanguage("zh-CN");   
    }

    private void English_Click(object sender, RoutedEventArgs e)
    {
        XamlLanguageConfigHelper.SetLanguage("en-US");
    }

    /// <summary>
    /// Static, so every MenuBar instance shares one theme; these literals apply only until
    /// InitTheme overwrites them from configuration.
    /// </summary>
    private static Brush overMenuColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF5A5A5A"));
    public static Brush OverMenuColor
    {
        get => overMenuColor;
        set => overMenuColor = value;
    }
    public static Brush MainMenuColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF131313"));
    /// <summary>
    /// Runs from the constructor, before any caller can have set OnColorSelect, so there it only
    /// replaces the two static brushes; a later call also passes the stored main and toolbar
    /// colours to the handler.
    /// </summary>
    public void InitTheme()
    {
        OverMenuColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ConfigHelper.ReadKey("OverMenuColor")));
        MainMenuColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ConfigHelper.ReadKey("MainMenuColor")));
        OnColorSelect?.Invoke((Color)ColorConverter.ConvertFromString(ConfigHelper.ReadKey("MainMenuColor")),
            (Color)ColorConverter.ConvertFromString(ConfigHelper.ReadKey("ToolBarColor")));
    }
    private void Color_Click(object sender, RoutedEventArgs e)
    {
        var colorDialog = new ColorDialog();
        var result = colorDialog.ShowDialog() == DialogResult.OK;
        if (result)
        {
            var selectColor = colorDialog.Color;
            var mainColor = Color.FromArgb(selectColor.A, selectColor.R, selectColor.G, selectColor.B);
            // Two lighter shades add 40 and 80 to each channel, capped at 255 so the byte cast
            // cannot wrap: R = 200 gives 240 for the toolbar shade and 280, capped to 255, for the
            // hover shade.
            var r = (selectColor.R + 40) > 255 ? 255 : (selectColor.R + 40);
            var r2 = (selectColor.R + 80) > 255 ? 255 : (selectColor.R + 80);
            var g = (selectColor.G + 40) > 255 ? 255 : (selectColor.G + 40);
            var g2 = (selectColor.G + 80) > 255 ? 255 : (selectColor.G + 80);
            var b = (selectColor.B + 40) > 255 ? 255 : (selectColor.B + 40);
            var b2 = (selectColor.B + 80) > 255 ? 255 : (selectColor.B + 80);
            Color secondColor = Color.FromArgb(selectColor.A, (byte)r, (byte)g, (byte)b);
            Color overMenuColor = Color.FromArgb(selectColor.A, (byte)r2, (byte)g2, (byte)b2);
            // All three colours are persisted so InitTheme can rebuild the theme from
            // configuration on the next start.
            OnColorSelect?.Invoke(mainColor, secondColor);
            OverMenuColor = new SolidColorBrush(overMenuColor);
            MainMenuColor = new SolidColorBrush(mainColor);
            ConfigHelper.SetKey("ToolBarColor", secondColor.ToString());
            ConfigHelper.SetKey("OverMenuColor", overMenuColor.ToString());
            ConfigHelper.SetKey("MainMenuColor", mainColor.ToString());
        }
    }
    //鼠标进入背景色处理
    private void Menu_MouseEnter(object sender, MouseEventArgs e)
    {
        var currentMenu = sender as MenuItem;
        // Text turns white on every hover, but the hover background is skipped while the submenu
        // is open, so the open item keeps the brush set in Menu_SubmenuOpened.
        currentMenu.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffffffff"));
        if (currentMenu.IsSubmenuOpen)
            return;
        currentMenu.Background = OverMenuColor;
    }
    //鼠标离开背景色处理
    private void Menu_MouseLeave(object sender, MouseEventArgs e)
    {
        var currentMenu = sender as MenuItem;
        // Items tagged "Main" return to no background unless their submenu is open; every other
        // item returns to the main theme brush.
        if (currentMenu.Tag != null && currentMenu.Tag.ToString().Equals("Main"))
        {
            if (currentMenu.IsSubmenuOpen)
                return;
            currentMenu.Background = null;
        }
        else
            currentMenu.Background = MainMenuColor;
    }

    /// <summary>
    /// 下拉菜单打开,子菜单反白处理
    /// </summary>
    private void Menu_SubmenuOpened(object sender, RoutedEventArgs e)
    {
        var currentMenu = sender as MenuItem;
        currentMenu.Background = MainMenuColor;
        if (currentMenu.HasItems)
        {
            // Only direct children are repainted; each child is cast to MenuItem.
            foreach (var child in currentMenu.Items)
            {
                var item = child as MenuItem;
                item.Background = MainMenuColor;
            }
        }
    }

    /// <summary>
    /// 下拉菜单关闭,背影色处理
    /// </summary>
    private void Menu_SubmenuClosed(object sender, RoutedEventArgs e)
    {
        var currentMenu = sender as MenuItem;
        currentMenu.Background = null;
    }
}
