/*
 * Adds two attached ICommand properties to a Slider that run when the user starts and finishes
 * dragging its thumb. Setting either command goes through a change handler that attaches
 * SliderOnLoaded. That handler finds the template's PART_Track and subscribes to its Thumb's
 * DragStarted and DragCompleted events. The event handlers read the commands at drag time and
 * execute them with a null parameter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DrareVik.Client.Core.Controls;

public class SliderExtension
{
    public static readonly DependencyProperty DragCompletedCommandProperty =
        DependencyProperty.RegisterAttached("DragCompletedCommand", typeof(ICommand), typeof(SliderExtension),
                                            new PropertyMetadata(null,
                                                                 OnDragCompletedCommandChanged));

    public static readonly DependencyProperty DragStartCommandProperty =
        DependencyProperty.RegisterAttached("DragStartCommand", typeof(ICommand), typeof(SliderExtension),
                                            new PropertyMetadata(null,
                                                                 OnDragStartCommandChanged));

    /// <summary>
    /// The thumb only exists once the template has loaded, so the hook waits for Loaded. The
    /// handler is removed before it is added so that setting both commands registers it only once.
    /// A slider that has loaded already is hooked at once, unless an earlier command hooked it.
    /// </summary>
    private static void OnDragStartCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Slider slider)
            return;
        if (e.NewValue is ICommand)
        {
            if (slider.IsLoaded)
            {
                if (e.OldValue is null && GetDragCompletedCommand(slider) is null) SliderOnLoaded(slider, null);
                return;
            }
            slider.Loaded -= SliderOnLoaded;
            slider.Loaded += SliderOnLoaded;
        }
    }

    /// <summary>
    /// This mirrors the drag-start handler. An already loaded slider is hooked here only when
    /// OldValue is null and the drag-start command is still unset, so setting the second command
    /// does not add a second pair of thumb handlers.
    /// </summary>
    private static void OnDragCompletedCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Slider slider)
            return;
        if (e.NewValue is ICommand)
        {
            if (slider.IsLoaded)
            {
                if (e.OldValue is null && GetDragStartCommand(slider) is null) SliderOnLoaded(slider, null);
                return;
            }
            slider.Loaded -= SliderOnLoaded;
            slider.Loaded += SliderOnLoaded;
        }
    }

    /// <summary>
    ///     事件:Loaded
    /// </summary>
    private static void SliderOnLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not Slider slider)
            return;

        // If the template has no Track named PART_Track, this returns without hooking. The Loaded
        // handler then stays attached, so the lookup runs again on the next Loaded.
        if (slider.Template.FindName("PART_Track", slider) is not Track track)
            return;

        // Each lambda looks up its command when the drag happens and skips a null one. Setting
        // only one of the two commands is therefore enough, and a command replaced later takes
        // effect without rehooking.
        track.Thumb.DragCompleted += (dragCompletedSender, dragCompletedArgs) =>
        {
            var command = GetDragCompletedCommand(slider);
            command?.Execute(null);
        };
        track.Thumb.DragStarted += (dragStartedSender, dragStartedArgs) =>
        {
            var command = GetDragStartCommand(slider);
            command?.Execute(null);
        };
        // Detaches itself once the thumb is hooked, so a later Loaded event does not add the drag
        // handlers a second time.
        slider.Loaded -= SliderOnLoaded;
    }

    public static void SetDragCompletedCommand(DependencyObject element, ICommand value)
    {
        element.SetValue(DragCompletedCommandProperty, value);
    }

    public static ICommand GetDragCompletedCommand(DependencyObject element)
    {
        return (ICommand)element.GetValue(DragCompletedCommandProperty);
    }

    public static void SetDragStartCommand(DependencyObject element, ICommand value)
    {
        element.SetValue(DragStartCommandProperty, value);
    }

    public static ICommand GetDragStartCommand(DependencyObject element)
    {
        return (ICommand)element.GetValue(DragStartCommandProperty);
    }
}
