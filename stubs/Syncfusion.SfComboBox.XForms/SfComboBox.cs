// Stand-in for Syncfusion's SfComboBox (a paid product; nothing of it is fetched): a view that
// shows the items of its bound DataSource; choosing one, by index or by item, raises
// SelectionChanged with that item as Value.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class SfComboBox : View
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(
            nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox), null);

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(SfComboBox), -1,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var comboBox = (SfComboBox)bindable;
                comboBox.SelectionChanged?.Invoke(comboBox, new SelectionChangedEventArgs(comboBox.SelectedItem));
            });

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public object SelectedItem
        {
            get => SelectedIndex >= 0 ? DataSource?.Cast<object>().ElementAtOrDefault(SelectedIndex) : null;
            set => SelectedIndex = DataSource?.Cast<object>().ToList().IndexOf(value) ?? -1;
        }

        /// <summary>
        /// These five are plain properties that nothing here reads, whereas Syncfusion's control
        /// uses them for editing, the clear button, the border and the text's size and colour.
        /// </summary>
        public bool IsEditableMode { get; set; }

        public bool ShowClearButton { get; set; }

        public bool ShowBorder { get; set; }

        public double TextSize { get; set; }

        public Color TextColor { get; set; }
    }
}
