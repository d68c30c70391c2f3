/*
 * Provides a Binding that maps its source value to one of two fixed objects, chosen by whether the
 * value counts as true. The converter created in Initialize keeps a reference back to this binding
 * and reads ValueIfTrue and ValueIfFalse at each conversion. Values assigned after construction
 * therefore still apply.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace DrareVik.Client.Core.Controls;

public class SwitchBindingExtension : Binding
{
    public SwitchBindingExtension()
    {
        Initialize();
    }

    public SwitchBindingExtension(string path)
        : base(path)
    {
        Initialize();
    }

    public SwitchBindingExtension(string path, object valueIfTrue, object valueIfFalse)
        : base(path)
    {
        Initialize();

        ValueIfTrue = valueIfTrue;
        ValueIfFalse = valueIfFalse;
    }

    private void Initialize()
    {
        // Binding.DoNothing as the default leaves the target unchanged when the chosen branch has
        // no value assigned.
        ValueIfTrue = DoNothing;
        ValueIfFalse = DoNothing;
        Converter = new SwitchConverter(this);
    }

    [ConstructorArgument("valueIfTrue")]
    public object ValueIfTrue { get; set; }

    [ConstructorArgument("valueIfFalse")]
    public object ValueIfFalse { get; set; }

    #region SwitchConverter

    private class SwitchConverter : IValueConverter
    {
        private readonly SwitchBindingExtension _switch;

        public SwitchConverter(SwitchBindingExtension switchExtension)
        {
            _switch = switchExtension;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Convert.ToBoolean treats null as false and any nonzero number as true, and it
                // accepts strings only as "True" or "False". Input that throws, such as "yes",
                // gives UnsetValue, so the target falls back.
                return System.Convert.ToBoolean(value) == true
                           ? _switch.ValueIfTrue
                           : _switch.ValueIfFalse;
            }
            catch
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning DoNothing means a two-way binding never writes back to its source.
            return DoNothing;
        }
    }

    #endregion
}
