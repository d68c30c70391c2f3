/*
 * Extends TabItem with brushes, icons, text, sizes and layout values for its default style and
 * template to bind to, covering the normal, mouse-over and pressed looks. Each property is a
 * dependency property with a CLR wrapper, and none has a change handler. After the template is
 * applied, OnApplyTemplate fills unset hover and pressed brushes from the normal Background and
 * Foreground. It also replaces an icon size of zero with the item's own Height or Width. The
 * static constructor makes WPF look up the default style by this type rather than by TabItem.
 */
using System.Windows;
using System.Windows.Controls;
using TabItem = System.Windows.Controls.TabItem;

namespace DrareVik.Client.Core.Controls;

public class SubManuTabItem : TabItem
{
    /// <summary>
    /// Tips is a plain string with no default value and no change handling.
    /// </summary>
    public static readonly DependencyProperty TipsProperty =
        DependencyProperty.Register("Tips", typeof(string), typeof(SubManuTabItem));

    /// <summary>
    /// IconMargin and HeaderMargin default to an all-zero Thickness, which is also the type's own
    /// default.
    /// </summary>
    public static readonly DependencyProperty IconMarginProperty =
        DependencyProperty.Register("IconMargin", typeof(Thickness), typeof(SubManuTabItem),
                                    new PropertyMetadata(new Thickness(0, 0, 0, 0)));

    public static readonly DependencyProperty HeaderMarginProperty =
        DependencyProperty.Register("HeaderMargin", typeof(Thickness), typeof(SubManuTabItem),
                                    new PropertyMetadata(new Thickness(0, 0, 0, 0)));

    /// <summary>
    /// These are registered without metadata, so their defaults are the first enum members:
    /// VerticalAlignment.Top here and HorizontalAlignment.Left below. HeaderCursor defaults to
    /// null.
    /// </summary>
    public static readonly DependencyProperty HeaderVerticalAlignmentProperty =
        DependencyProperty.Register("HeaderVerticalAlignment", typeof(VerticalAlignment), typeof(SubManuTabItem));

    public static readonly DependencyProperty HeaderHorizontalAlignmentProperty =
        DependencyProperty.Register("HeaderHorizontalAlignment", typeof(HorizontalAlignment), typeof(SubManuTabItem));

    public static readonly DependencyProperty HeaderCursorProperty =
        DependencyProperty.Register("HeaderCursor", typeof(System.Windows.Input.Cursor), typeof(SubManuTabItem));

    /// <summary>
    /// Icon sizes default to 24.0, so OnApplyTemplate replaces them only when 0 has been set
    /// explicitly. The trailing null means there is no change callback.
    /// </summary>
    public static readonly DependencyProperty IconHeightProperty =
        DependencyProperty.Register("IconHeight", typeof(double), typeof(SubManuTabItem),
                                    new PropertyMetadata(24.0, null));

    public static readonly DependencyProperty IconWidthProperty =
        DependencyProperty.Register("IconWidth", typeof(double), typeof(SubManuTabItem),
                                    new PropertyMetadata(24.0, null));

    public static readonly DependencyProperty IconContentMarginProperty =
        DependencyProperty.Register("IconContentMargin", typeof(Thickness), typeof(SubManuTabItem),
                                    new PropertyMetadata(new Thickness(0, 0, 0, 0), null));

    /// <summary>
    /// CornerRadius has no metadata, so every corner defaults to a radius of zero.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(SubManuTabItem));

    /// <summary>
    /// Orientation defaults to Vertical unless a style or caller sets it.
    /// </summary>
    public static readonly DependencyProperty OrientationProperty =
        DependencyProperty.Register("Orientation", typeof(Orientation), typeof(SubManuTabItem),
                                    new PropertyMetadata(Orientation.Vertical, null));

    /// <summary>
    /// Text and the three icon properties are registered with RegisterAttached. The instance
    /// wrappers below still read and write them on this item like ordinary properties.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.RegisterAttached("Text", typeof(string), typeof(SubManuTabItem));

    public static readonly DependencyProperty IconProperty =
        DependencyProperty.RegisterAttached("Icon", typeof(System.Windows.Media.ImageSource), typeof(SubManuTabItem));

    public static readonly DependencyProperty MousePressIconProperty =
        DependencyProperty.RegisterAttached("MousePressIcon", typeof(System.Windows.Media.ImageSource),
                                            typeof(SubManuTabItem));

    public static readonly DependencyProperty MouseOverIconProperty =
        DependencyProperty.RegisterAttached("MouseOverIcon", typeof(System.Windows.Media.ImageSource),
                                            typeof(SubManuTabItem));

    /// <summary>
    /// The hover and pressed backgrounds and foregrounds have no default. Any of them left null is
    /// filled in OnApplyTemplate.
    /// </summary>
    public static readonly DependencyProperty MouseOverBackgroundProperty =
        DependencyProperty.Register("MouseOverBackground", typeof(System.Windows.Media.Brush),
                                    typeof(SubManuTabItem));

    public static readonly DependencyProperty MousePressBackgroundProperty =
        DependencyProperty.Register("MousePressBackground", typeof(System.Windows.Media.Brush),
                                    typeof(SubManuTabItem));

    public static readonly DependencyProperty MouseOverForegroundProperty =
        DependencyProperty.Register("MouseOverForeground", typeof(System.Windows.Media.Brush), typeof(SubManuTabItem));

    public static readonly DependencyProperty MousePressForegroundProperty =
        DependencyProperty.Register("MousePressForeground", typeof(System.Windows.Media.Brush), typeof(SubManuTabItem));


    /// <summary>
    /// The border brushes default to null and, unlike the background and foreground brushes, get no
    /// fallback in OnApplyTemplate.
    /// </summary>
    public static readonly DependencyProperty MouseOverBorderBrushProperty =
        DependencyProperty.Register("MouseOverBorderBrush", typeof(System.Windows.Media.Brush), typeof(SubManuTabItem),
                                    new PropertyMetadata(null, null));

    public static readonly DependencyProperty MouseDownBorderBrushProperty =
        DependencyProperty.Register("MouseDownBorderBrush", typeof(System.Windows.Media.Brush), typeof(SubManuTabItem),
                                    new PropertyMetadata(null, null));

    /// <summary>
    /// TextVisibility defaults to Visible, so the text shows unless a style or caller hides it.
    /// </summary>
    public static readonly DependencyProperty TextVisibilityProperty =
        DependencyProperty.Register("TextVisibility", typeof(Visibility), typeof(SubManuTabItem),
                                    new PropertyMetadata(Visibility.Visible, null));


    public string Tips
    {
        get => (string)GetValue(TipsProperty);
        set => SetValue(TipsProperty, value);
    }

    public double IconHeight
    {
        get => (double)GetValue(IconHeightProperty);
        set => SetValue(IconHeightProperty, value);
    }

    public double IconWidth
    {
        get => (double)GetValue(IconWidthProperty);
        set => SetValue(IconWidthProperty, value);
    }

    public Thickness IconContentMargin
    {
        get => (Thickness)GetValue(IconContentMarginProperty);
        set => SetValue(IconContentMarginProperty, value);
    }

    public Orientation Orientation
    {
        get => (Orientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    public System.Windows.Media.ImageSource Icon
    {
        get => (System.Windows.Media.ImageSource)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public System.Windows.Media.ImageSource MouseOverIcon
    {
        get => (System.Windows.Media.ImageSource)GetValue(MouseOverIconProperty);
        set => SetValue(MouseOverIconProperty, value);
    }

    public System.Windows.Media.ImageSource MousePressIcon
    {
        get => (System.Windows.Media.ImageSource)GetValue(MousePressIconProperty);
        set => SetValue(MousePressIconProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public System.Windows.Media.Brush MouseOverForeground
    {
        get => (System.Windows.Media.Brush)GetValue(MouseOverForegroundProperty);
        set => SetValue(MouseOverForegroundProperty, value);
    }

    public System.Windows.Media.Brush MousePressForeground
    {
        get => (System.Windows.Media.Brush)GetValue(MousePressForegroundProperty);
        set => SetValue(MousePressForegroundProperty, value);
    }

    public CornerRadius CornerRadius
    {
        get => (CornerRadius)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    public System.Windows.Media.Brush MouseOverBorderBrush
    {
        get => (System.Windows.Media.Brush)GetValue(MouseOverBorderBrushProperty);
        set => SetValue(MouseOverBorderBrushProperty, value);
    }

    public System.Windows.Media.Brush MouseDownBorderBrush
    {
        get => (System.Windows.Media.Brush)GetValue(MouseDownBorderBrushProperty);
        set => SetValue(MouseDownBorderBrushProperty, value);
    }

    public System.Windows.Media.Brush MouseOverBackground
    {
        get => (System.Windows.Media.Brush)GetValue(MouseOverBackgroundProperty);
        set => SetValue(MouseOverBackgroundProperty, value);
    }

    public System.Windows.Media.Brush MousePressBackground
    {
        get => (System.Windows.Media.Brush)GetValue(MousePressBackgroundProperty);
        set => SetValue(MousePressBackgroundProperty, value);
    }

    public System.Windows.Input.Cursor HeaderCursor
    {
        get => (System.Windows.Input.Cursor)GetValue(HeaderCursorProperty);
        set => SetValue(HeaderCursorProperty, value);
    }

    public HorizontalAlignment HeaderHorizontalAlignment
    {
        get => (HorizontalAlignment)GetValue(HeaderHorizontalAlignmentProperty);
        set => SetValue(HeaderHorizontalAlignmentProperty, value);
    }

    public VerticalAlignment HeaderVerticalAlignment
    {
        get => (VerticalAlignment)GetValue(HeaderVerticalAlignmentProperty);
        set => SetValue(HeaderVerticalAlignmentProperty, value);
    }

    public Thickness HeaderMargin
    {
        get => (Thickness)GetValue(HeaderMarginProperty);
        set => SetValue(HeaderMarginProperty, value);
    }

    public Thickness IconMargin
    {
        get => (Thickness)GetValue(IconMarginProperty);
        set => SetValue(IconMarginProperty, value);
    }

    public Visibility TextVisibility
    {
        get => (Visibility)GetValue(TextVisibilityProperty);
        set => SetValue(TextVisibilityProperty, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // The order matters because MouseOverBackground is filled first, so an unset
        // MousePressBackground then takes the hover brush. For example, with Background red and
        // MouseOverBackground blue, the pressed brush becomes blue. With neither the hover nor the
        // pressed brush set, all three end up red.
        MouseOverBackground ??= Background;
        if (MousePressBackground == null) MousePressBackground = MouseOverBackground ?? Background;
        // The foregrounds use the same order, with Foreground as the base brush.
        MouseOverForeground ??= Foreground;
        if (MousePressForeground == null) MousePressForeground = MouseOverForeground ?? Foreground;

        // Only an explicit 0 triggers this, since the default is 24.0. Height and Width are NaN
        // unless they have been set, so an unsized item passes NaN on to the icon size.
        if (IconHeight == 0)
            IconHeight = Height;

        if (IconWidth == 0)
            IconWidth = Width;
    }

    static SubManuTabItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SubManuTabItem),
                                                 new FrameworkPropertyMetadata(typeof(SubManuTabItem)));
    }
}
