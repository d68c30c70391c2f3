/*
 * Defines a toggle control built on CheckBox, so its checked state and click handling come from
 * the base class, and adds dependency properties that a style can bind to for icons, text, state
 * brushes and header sizing. The static constructor makes the control look up a default style
 * keyed by its own type. When a template is applied, OnApplyTemplate fills each hover or press
 * brush or icon left null, and each header or icon size left at zero, from the control's normal
 * values. A caller then only needs to set the states that should differ.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DrareVik.Client.Core.Controls
{
    /// <summary>
    /// IsChecked and its toggling are inherited from CheckBox; nothing in this class reacts to the
    /// checked state itself.
    /// </summary>
    public class CustomToggleButton : CheckBox
    {
        /// <summary>
        /// Defaults to Visible, so any label bound to it shows unless a caller changes it.
        /// </summary>
        public static readonly DependencyProperty TextVisibilityProperty =
            DependencyProperty.Register("TextVisibility",
                typeof(Visibility), typeof(CustomToggleButton),
                new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty TipsProperty = DependencyProperty.Register("Tips",
            typeof(string), typeof(CustomToggleButton), new PropertyMetadata(null));

        public static readonly DependencyProperty IconMarginProperty =
            DependencyProperty.Register("IconMargin",
                typeof(Thickness), typeof(CustomToggleButton),
                new PropertyMetadata(new Thickness(0, 0, 0, 0)));

        /// <summary>
        /// HeaderWidth and HeaderHeight default to 0.0, which OnApplyTemplate treats as unset and
        /// replaces with Width and Height, so a header of truly zero size cannot be kept by setting
        /// 0.
        /// </summary>
        public static readonly DependencyProperty HeaderWidthProperty = DependencyProperty.Register("HeaderWidth",
            typeof(double), typeof(CustomToggleButton), new PropertyMetadata(0.0));

        public static readonly DependencyProperty HeaderHeightProperty = DependencyProperty.Register("HeaderHeight",
            typeof(double), typeof(CustomToggleButton), new PropertyMetadata(0.0));

        public static readonly DependencyProperty HeaderMarginProperty = DependencyProperty.Register("HeaderMargin",
            typeof(Thickness), typeof(CustomToggleButton),
            new PropertyMetadata(new Thickness(0, 0, 0, 0)));

        public static readonly DependencyProperty HeaderVerticalAlignmentProperty =
            DependencyProperty.Register("HeaderVerticalAlignment",
                typeof(VerticalAlignment),
                typeof(CustomToggleButton),
                new PropertyMetadata(VerticalAlignment.Stretch));

        public static readonly DependencyProperty HeaderHorizontalAlignmentProperty =
            DependencyProperty.Register("HeaderHorizontalAlignment",
                typeof(HorizontalAlignment), typeof(CustomToggleButton),
                new PropertyMetadata(HorizontalAlignment.Stretch));

        public static readonly DependencyProperty HeaderCursorProperty =
            DependencyProperty.Register("HeaderCursor", typeof(Cursor),
                typeof(CustomToggleButton), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to 24.0, so the zero check in OnApplyTemplate only substitutes the control's
        /// Height when a caller sets IconHeight to 0 explicitly; IconWidth below works the same
        /// way.
        /// </summary>
        public static readonly DependencyProperty IconHeightProperty = DependencyProperty.Register("IconHeight",
            typeof(double), typeof(CustomToggleButton), new PropertyMetadata(24.0));

        public static readonly DependencyProperty IconWidthProperty = DependencyProperty.Register("IconWidth",
            typeof(double), typeof(CustomToggleButton), new PropertyMetadata(24.0));

        public static readonly DependencyProperty IconContentMarginProperty =
            DependencyProperty.Register("IconContentMargin",
                typeof(Thickness), typeof(CustomToggleButton),
                new PropertyMetadata(new Thickness(0, 0, 0, 0)));

        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius",
            typeof(CornerRadius), typeof(CustomToggleButton), new PropertyMetadata(new CornerRadius(0)));

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation",
            typeof(Orientation), typeof(CustomToggleButton), new PropertyMetadata(Orientation.Vertical));

        /// <summary>
        /// These four are registered with RegisterAttached rather than Register, with this class as
        /// owner; the instance wrappers below still read and write them on this control through
        /// GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached("Text",
            typeof(string), typeof(CustomToggleButton), new PropertyMetadata(null));

        public static readonly DependencyProperty IconProperty = DependencyProperty.RegisterAttached("Icon",
            typeof(ImageSource), typeof(CustomToggleButton), new PropertyMetadata(null));

        public static readonly DependencyProperty MousePressIconProperty =
            DependencyProperty.RegisterAttached("MousePressIcon", typeof(ImageSource),
                typeof(CustomToggleButton), new PropertyMetadata(null));

        public static readonly DependencyProperty MouseOverIconProperty =
            DependencyProperty.RegisterAttached("MouseOverIcon", typeof(ImageSource),
                typeof(CustomToggleButton), new PropertyMetadata(null));

        /// <summary>
        /// The four hover and press brushes get no metadata, so their default is null, which is the
        /// value OnApplyTemplate tests to decide whether to fill them in.
        /// </summary>
        public static readonly DependencyProperty MouseOverBackgroundProperty =
            DependencyProperty.Register("MouseOverBackground", typeof(Brush), typeof(CustomToggleButton));

        public static readonly DependencyProperty MousePressBackgroundProperty =
            DependencyProperty.Register("MousePressBackground", typeof(Brush), typeof(CustomToggleButton));

        public static readonly DependencyProperty MouseOverForegroundProperty =
            DependencyProperty.Register("MouseOverForeground", typeof(Brush), typeof(CustomToggleButton));

        public static readonly DependencyProperty MousePressForegroundProperty =
            DependencyProperty.Register("MousePressForeground", typeof(Brush), typeof(CustomToggleButton));

        /// <summary>
        /// The two border brushes default to null and, unlike the other state brushes, get no
        /// fallback in OnApplyTemplate, so they stay null unless set.
        /// </summary>
        public static readonly DependencyProperty MouseOverBorderBrushProperty =
            DependencyProperty.Register("MouseOverBorderBrush", typeof(Brush),
                typeof(CustomToggleButton), new PropertyMetadata(null));

        public static readonly DependencyProperty MouseDownBorderBrushProperty =
            DependencyProperty.Register("MouseDownBorderBrush", typeof(Brush),
                typeof(CustomToggleButton), new PropertyMetadata(null));

        /// <summary>
        /// Overriding DefaultStyleKey with this type makes WPF look for a style keyed by
        /// CustomToggleButton instead of reusing the CheckBox style, which is what lets a template
        /// bind to the added properties.
        /// </summary>
        static CustomToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CustomToggleButton),
                new FrameworkPropertyMetadata(typeof(CustomToggleButton)));
        }

        /// <summary>
        /// Runs each time a template is applied and copies values as they are at that moment, so
        /// later changes to Background, Foreground or Icon do not reach hover and press values it
        /// already filled. Filled values are no longer null or zero, so a later template change
        /// leaves them alone.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The hover brush is filled first because the press brush below falls back to it.
            if (MouseOverBackground == null)
            {
                MouseOverBackground = Background;
            }

            // The press brush prefers the hover brush; the inner null branch is reached only when
            // Background was also null, so it copies null. Example: Background red with both state
            // brushes unset gives red for hover and press; with MouseOverBackground blue, press
            // gets blue.
            if (MousePressBackground == null)
            {
                if (MouseOverBackground == null)
                {
                    MousePressBackground = Background;
                }
                else
                {
                    MousePressBackground = MouseOverBackground;
                }
            }

            // Foreground follows the same two-step chain as the background: hover from Foreground,
            // then press from hover.
            if (MouseOverForeground == null)
            {
                MouseOverForeground = Foreground;
            }

            if (MousePressForeground == null)
            {
                if (MouseOverForeground == null)
                {
                    MousePressForeground = Foreground;
                }
                else
                {
                    MousePressForeground = MouseOverForeground;
                }
            }

            // Zero means unset here; the control's own Height and Width are copied as they stand
            // at this moment.
            if (IconHeight == 0)
            {
                IconHeight = Height;
            }
            
            if (IconWidth == 0)
            {
                IconWidth = Width;
            }

            // With HeaderHeight and HeaderWidth at their 0.0 default, a control 40 high and 120
            // wide gets a 40 by 120 header.
            if (HeaderHeight == 0)
            {
                HeaderHeight = Height;
            }
            
            if (HeaderWidth == 0)
            {
                HeaderWidth = Width;
            }
            
            // Both icon states fall back straight to Icon, not to each other, so with only Icon
            // set all three states show the same image, and setting MouseOverIcon alone leaves
            // MousePressIcon equal to Icon.
            if (MouseOverIcon == null) MouseOverIcon = Icon;
            if (MousePressIcon == null) MousePressIcon = Icon;
        }

        /// <summary>
        /// Each wrapper below only forwards to GetValue and SetValue; bindings, styles and
        /// animations set the dependency property directly and skip these accessors, so any logic
        /// placed here would not run for them.
        /// </summary>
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

        /// <summary>
        /// Defaults to Vertical; no code in this class reads it, so its effect comes only from
        /// whatever binds to it.
        /// </summary>
        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public ImageSource MouseOverIcon
        {
            get => (ImageSource)GetValue(MouseOverIconProperty);
            set => SetValue(MouseOverIconProperty, value);
        }

        public ImageSource MousePressIcon
        {
            get => (ImageSource)GetValue(MousePressIconProperty);
            set => SetValue(MousePressIconProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Brush MouseOverForeground
        {
            get => (Brush)GetValue(MouseOverForegroundProperty);
            set => SetValue(MouseOverForegroundProperty, value);
        }

        public Brush MousePressForeground
        {
            get => (Brush)GetValue(MousePressForegroundProperty);
            set => SetValue(MousePressForegroundProperty, value);
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public Brush MouseOverBorderBrush
        {
            get => (Brush)GetValue(MouseOverBorderBrushProperty);
            set => SetValue(MouseOverBorderBrushProperty, value);
        }

        /// <summary>
        /// Named MouseDown rather than MousePress like the other state properties, so styles must
        /// bind to this exact name.
        /// </summary>
        public Brush MouseDownBorderBrush
        {
            get => (Brush)GetValue(MouseDownBorderBrushProperty);
            set => SetValue(MouseDownBorderBrushProperty, value);
        }

        public Brush MouseOverBackground
        {
            get => (Brush)GetValue(MouseOverBackgroundProperty);
            set => SetValue(MouseOverBackgroundProperty, value);
        }

        public Brush MousePressBackground
        {
            get => (Brush)GetValue(MousePressBackgroundProperty);
            set => SetValue(MousePressBackgroundProperty, value);
        }

        public Cursor HeaderCursor
        {
            get => (Cursor)GetValue(HeaderCursorProperty);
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

        public double HeaderHeight
        {
            get => (double)GetValue(HeaderHeightProperty);
            set => SetValue(HeaderHeightProperty, value);
        }

        public double HeaderWidth
        {
            get => (double)GetValue(HeaderWidthProperty);
            set => SetValue(HeaderWidthProperty, value);
        }

        public Thickness IconMargin
        {
            get => (Thickness)GetValue(IconMarginProperty);
            set => SetValue(IconMarginProperty, value);
        }

        /// <summary>
        /// Uses the Visibility enum, so Collapsed removes the label from layout while Hidden keeps
        /// its space.
        /// </summary>
        public Visibility TextVisibility
        {
            get => (Visibility)GetValue(TextVisibilityProperty);
            set => SetValue(TextVisibilityProperty, value);
        }
    }
}
