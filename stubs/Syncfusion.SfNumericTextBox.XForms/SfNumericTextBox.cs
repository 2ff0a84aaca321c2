// Stand-in for Syncfusion's SfNumericTextBox (a paid product; nothing of it is fetched): a view
// holding a number. A value given as text (XAML, a saved preference, the user's typing) is read
// with the invariant culture and kept to MaximumNumberDecimalDigits; text that is no number is
// refused and raises nothing; a changed value raises ValueChanged with it.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfNumericTextBox.XForms
{
    public class ValueEventArgs : EventArgs
    {
        public ValueEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class SfNumericTextBox : View
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value), typeof(object), typeof(SfNumericTextBox), 0d,
            coerceValue: (bindable, value) => ((SfNumericTextBox)bindable).ToNumber(value),
            propertyChanged: (bindable, oldValue, newValue) =>
                ((SfNumericTextBox)bindable).ValueChanged?.Invoke(bindable, new ValueEventArgs(newValue)));

        public event EventHandler<ValueEventArgs> ValueChanged;

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public int MaximumNumberDecimalDigits { get; set; } = 2;

        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get; set; }

        public Color TextColor { get; set; }

        public Color BorderColor { get; set; }

        public ReturnType ReturnType { get; set; }

        object ToNumber(object value)
        {
            double number;
            if (value is string text)
            {
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    return Value;
            }
            else
                number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return Math.Round(number, MaximumNumberDecimalDigits);
        }
    }
}
