/*
 * Defines a menu item that carries three extra brushes for its template to bind to and has its own
 * default style. When the template is applied, any of those brushes that is still null falls back
 * to the item's Background.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MenuItem = System.Windows.Controls.MenuItem;

namespace DrareVik.Client.Core.Controls;

public class MyMenu : MenuItem
{
    public static readonly DependencyProperty MainColorProperty =
        DependencyProperty.Register("MainColor", typeof(Brush), typeof(MyMenu));

    public static readonly DependencyProperty ToolBarColorProperty =
        DependencyProperty.Register("ToolBarColor", typeof(Brush), typeof(MyMenu));

    public static readonly DependencyProperty ToolbarOverColorProperty =
        DependencyProperty.Register("ToolbarOverColor", typeof(Brush), typeof(MyMenu));

    public Brush MainColor
    {
        get => (Brush)GetValue(MainColorProperty);
        set => SetValue(MainColorProperty, value);
    }

    public Brush ToolBarColor
    {
        get => (Brush)GetValue(ToolBarColorProperty);
        set => SetValue(ToolBarColorProperty, value);
    }

    public Brush ToolbarOverColor
    {
        get => (Brush)GetValue(ToolbarOverColorProperty);
        set => SetValue(ToolbarOverColorProperty, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // This runs after base.OnApplyTemplate and fills only null brushes. A brush set in XAML or
        // by a style is kept, and an unset one takes Background as it stands at this moment.
        MainColor ??= Background;
        ToolBarColor ??= Background;
        ToolbarOverColor ??= Background;
    }

    static MyMenu()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(MyMenu), new FrameworkPropertyMetadata(typeof(MyMenu)));
    }
}
