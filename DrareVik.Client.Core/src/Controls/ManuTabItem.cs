/*
 * Defines a tab item with icon, text and hover or pressed state brushes, all stored as dependency
 * properties. The static constructor ties the item to a style keyed by its own type. When the
 * template is applied, unset hover and press brushes are filled from the normal background and
 * foreground, with pressed falling back to the hover brush. A zero icon size is replaced by the
 * item's own size. The remaining members are property wrappers over their registrations.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DrareVik.Client.Core.Controls
{
    public class ManuTabItem : TabItem
    {
        static ManuTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ManuTabItem), new FrameworkPropertyMetadata(typeof(ManuTabItem)));

        }


        public override void OnApplyTemplate()
        {
            // The fallbacks run after the base template setup and only replace null values, so
            // brushes set in XAML or by a style are kept.
            base.OnApplyTemplate();
            if (MouseOverBackground == null)
            {
                MouseOverBackground = Background;
            }
            // By this point MouseOverBackground has already been filled from Background if it was
            // null, so pressed normally copies the hover brush. The inner branch only matters when
            // Background itself is null, and then both branches give the same result. Example:
            // with only Background set to red, hover and pressed both become red.
            if (MousePressBackground == null)
            {
                if (MouseOverBackground == null)
                {
                    MousePressBackground = Background;
                }
                else
                    MousePressBackground = MouseOverBackground;
            }

            if (MouseOverForeground == null)
            {
                MouseOverForeground = Foreground;
            }
            // Text brushes follow the same chain: pressed takes the hover foreground, which itself
            // defaults to Foreground.
            if (MousePressForeground == null)
            {
                if (MouseOverForeground == null)
                {
                    MousePressForeground = Foreground;
                }
                else
                    MousePressForeground = MouseOverForeground;
            }

            // The icon sizes default to 24, so this only runs when 0 was set explicitly. The
            // item's Height and Width are copied, and an unset Height or Width copies NaN.
            if (IconHeight == 0.0)
            {
                IconHeight = this.Height;
            }
            if (IconWidth == 0.0)
            {
                IconWidth = this.Width;
            }
        }

        public string Tips
        {
            get { return (string)GetValue(TipsProperty); }
            set { SetValue(TipsProperty, value); }
        }
        /// <summary>
        /// Registered with null metadata, so Tips defaults to null.
        /// </summary>
        public static readonly DependencyProperty TipsProperty =
            DependencyProperty.Register("Tips", typeof(string), typeof(ManuTabItem), null);


        public double IconHeight
        {
            get { return (double)GetValue(IconHeightProperty); }
            set { SetValue(IconHeightProperty, value); }
        }
        /// <summary>
        /// The 24.0 default keeps an unset icon size clear of the zero check in OnApplyTemplate.
        /// </summary>
        public static readonly DependencyProperty IconHeightProperty =
            DependencyProperty.Register("IconHeight", typeof(double), typeof(ManuTabItem), new PropertyMetadata(24.0, null));


        public double IconWidth
        {
            get { return (double)GetValue(IconWidthProperty); }
            set { SetValue(IconWidthProperty, value); }
        }
        public static readonly DependencyProperty IconWidthProperty =
            DependencyProperty.Register("IconWidth", typeof(double), typeof(ManuTabItem), new PropertyMetadata(24.0, null));

        public Thickness IconContentMargin
        {
            get { return (Thickness)GetValue(IconContentMarginProperty); }
            set { SetValue(IconContentMarginProperty, value); }
        }
        /// <summary>
        /// Defaults to zero on all four sides.
        /// </summary>
        public static readonly DependencyProperty IconContentMarginProperty =
            DependencyProperty.Register("IconContentMargin", typeof(Thickness), typeof(ManuTabItem), new PropertyMetadata(new Thickness(0.0, 0.0, 0.0, 0.0), null));



        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
        /// <summary>
        /// With null metadata the default is the type's default, a CornerRadius of zero on every
        /// corner.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ManuTabItem), null);



        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
        /// <summary>
        /// Defaults to Orientation.Vertical rather than the enum's first value, Horizontal.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ManuTabItem), new PropertyMetadata(Orientation.Vertical, null));



        /// <summary>
        /// Text, Icon, MousePressIcon and MouseOverIcon are registered as attached properties owned
        /// by this type, so the same keys can also be stored on other elements with SetValue. Here
        /// they are read and written through the instance wrappers below, and none has a default
        /// other than null.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached("Text", typeof(string), typeof(ManuTabItem), null);


        public static readonly DependencyProperty IconProperty =
            DependencyProperty.RegisterAttached("Icon", typeof(System.Windows.Media.ImageSource), typeof(ManuTabItem), null);


        public static readonly DependencyProperty MousePressIconProperty =
            DependencyProperty.RegisterAttached("MousePressIcon", typeof(System.Windows.Media.ImageSource), typeof(ManuTabItem), null);


        public static readonly DependencyProperty MouseOverIconProperty =
            DependencyProperty.RegisterAttached("MouseOverIcon", typeof(System.Windows.Media.ImageSource), typeof(ManuTabItem), null);


        /// <summary>
        /// The four state brushes have no metadata and default to null, which is the value
        /// OnApplyTemplate checks before filling them.
        /// </summary>
        public static readonly DependencyProperty MouseOverBackgroundProperty =
            DependencyProperty.Register("MouseOverBackground", typeof(System.Windows.Media.Brush), typeof(ManuTabItem));


        public static readonly DependencyProperty MousePressBackgroundProperty =
            DependencyProperty.Register("MousePressBackground", typeof(System.Windows.Media.Brush), typeof(ManuTabItem));


        public static readonly DependencyProperty MouseOverForegroundProperty =
            DependencyProperty.Register("MouseOverForeground", typeof(System.Windows.Media.Brush), typeof(ManuTabItem));


        public static readonly DependencyProperty MousePressForegroundProperty =
            DependencyProperty.Register("MousePressForeground", typeof(System.Windows.Media.Brush), typeof(ManuTabItem));


        /// <summary>
        /// The border brushes also default to null but get no fallback in OnApplyTemplate, so they
        /// stay null unless set.
        /// </summary>
        public static readonly DependencyProperty MouseOverBorderBrushProperty =
            DependencyProperty.Register("MouseOverBorderBrush", typeof(System.Windows.Media.Brush), typeof(ManuTabItem), new PropertyMetadata(null, null));


        public static readonly DependencyProperty MouseDownBorderBrushProperty =
            DependencyProperty.Register("MouseDownBorderBrush", typeof(System.Windows.Media.Brush), typeof(ManuTabItem), new PropertyMetadata(null, null));



        /// <summary>
        /// Wraps the attached IconProperty and reads and writes the value on this item.
        /// </summary>
        public System.Windows.Media.ImageSource Icon
        {
            get { return (System.Windows.Media.ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public System.Windows.Media.ImageSource MouseOverIcon
        {
            get { return (System.Windows.Media.ImageSource)GetValue(MouseOverIconProperty); }
            set { SetValue(MouseOverIconProperty, value); }
        }

        public System.Windows.Media.ImageSource MousePressIcon
        {
            get { return (System.Windows.Media.ImageSource)GetValue(MousePressIconProperty); }
            set { SetValue(MousePressIconProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public System.Windows.Media.Brush MouseOverForeground
        {
            get { return (System.Windows.Media.Brush)GetValue(MouseOverForegroundProperty); }
            set { SetValue(MouseOverForegroundProperty, value); }
        }

        public System.Windows.Media.Brush MousePressForeground
        {
            get { return (System.Windows.Media.Brush)GetValue(MousePressForegroundProperty); }
            set { SetValue(MousePressForegroundProperty, value); }
        }



        public System.Windows.Media.Brush MouseOverBorderBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(MouseOverBorderBrushProperty); }
            set { SetValue(MouseOverBorderBrushProperty, value); }
        }

        public System.Windows.Media.Brush MouseDownBorderBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(MouseDownBorderBrushProperty); }
            set { SetValue(MouseDownBorderBrushProperty, value); }
        }



        /// <summary>
        /// Both background brushes are filled by OnApplyTemplate while still null, so reading them
        /// after the template is applied gives the fallback rather than null.
        /// </summary>
        public System.Windows.Media.Brush MouseOverBackground
        {
            get { return (System.Windows.Media.Brush)GetValue(MouseOverBackgroundProperty); }
            set { SetValue(MouseOverBackgroundProperty, value); }
        }

        public System.Windows.Media.Brush MousePressBackground
        {
            get { return (System.Windows.Media.Brush)GetValue(MousePressBackgroundProperty); }
            set { SetValue(MousePressBackgroundProperty, value); }
        }

        public System.Windows.Input.Cursor HeaderCursor
        {
            get { return (System.Windows.Input.Cursor)GetValue(HeaderCursorProperty); }
            set { SetValue(HeaderCursorProperty, value); }
        }

        /// <summary>
        /// Registered with null metadata, so HeaderCursor defaults to null.
        /// </summary>
        public static readonly DependencyProperty HeaderCursorProperty =
            DependencyProperty.Register("HeaderCursor", typeof(System.Windows.Input.Cursor), typeof(ManuTabItem), null); 

        public System.Windows.HorizontalAlignment HeaderHorizontalAlignment
        {
            get { return (System.Windows.HorizontalAlignment)GetValue(HeaderHorizontalAlignmentProperty); }
            set { SetValue(HeaderHorizontalAlignmentProperty, value); }
        }
        /// <summary>
        /// Null metadata gives the enum's first value, HorizontalAlignment.Left, as the default.
        /// </summary>
        public static readonly DependencyProperty HeaderHorizontalAlignmentProperty =
            DependencyProperty.Register("HeaderHorizontalAlignment", typeof(System.Windows.HorizontalAlignment), typeof(ManuTabItem), null);


        public System.Windows.VerticalAlignment HeaderVerticalAlignment
        {
            get { return (System.Windows.VerticalAlignment)GetValue(HeaderVerticalAlignmentProperty); }
            set { SetValue(HeaderVerticalAlignmentProperty, value); }
        }
        /// <summary>
        /// The default here is likewise the enum's first value, VerticalAlignment.Top.
        /// </summary>
        public static readonly DependencyProperty HeaderVerticalAlignmentProperty =
            DependencyProperty.Register("HeaderVerticalAlignment", typeof(System.Windows.VerticalAlignment), typeof(ManuTabItem), null);

        public System.Windows.Thickness HeaderMargin
        {
            get { return (System.Windows.Thickness)GetValue(HeaderMarginProperty); }
            set { SetValue(HeaderMarginProperty, value); }
        }
        /// <summary>
        /// Header and icon margins default to zero on all sides.
        /// </summary>
        public static readonly DependencyProperty HeaderMarginProperty =
            DependencyProperty.Register("HeaderMargin", typeof(System.Windows.Thickness), typeof(ManuTabItem), new PropertyMetadata(new System.Windows.Thickness(0.0, 0.0, 0.0, 0.0), null));


        public System.Windows.Thickness IconMargin
        {
            get { return (System.Windows.Thickness)GetValue(IconMarginProperty); }
            set { SetValue(IconMarginProperty, value); }
        }
        public static readonly DependencyProperty IconMarginProperty =
            DependencyProperty.Register("IconMargin", typeof(System.Windows.Thickness), typeof(ManuTabItem), new PropertyMetadata(new System.Windows.Thickness(0.0, 0.0, 0.0, 0.0), null));


        public Visibility TextVisibility
        {
            get { return (Visibility)GetValue(TextVisibilityProperty); }
            set { SetValue(TextVisibilityProperty, value); }
        }
        /// <summary>
        /// The text shows unless TextVisibility is changed from its Visible default.
        /// </summary>
        public static readonly DependencyProperty TextVisibilityProperty =
            DependencyProperty.Register("TextVisibility", typeof(Visibility), typeof(ManuTabItem), new PropertyMetadata(Visibility.Visible, null));
    }
}
