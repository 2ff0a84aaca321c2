// Stand-in for the phone's screen and touch (part of stubs/Host): shows the app's shell on a
// phone-sized display, lays pages out, prints the current page and its alerts, and takes the
// user's touches as typed lines (see Program.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SkiaSharp.Views.Forms;
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace WindZero.Host
{
    class Screen
    {
        /// <summary>
        /// The page area in device-independent units: the display less the title and tab bars.
        /// </summary>
        static readonly Rectangle PageArea = new Rectangle(0, 0, PhoneInfo.PixelWidth / PhoneInfo.Density, PhoneInfo.PixelHeight / PhoneInfo.Density - 112);

        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        Shell shell;
        Page shown;
        Dictionary<string, Element> named = new Dictionary<string, Element>();

        public void Start()
        {
            // In this stub an alert is printed and stays open until an answer command, instead of
            // showing a dialog as on a phone; SetResult then completes the page's DisplayAlert
            // task with true for the accept button.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                alerts.Add(alert);
                Console.WriteLine($"ALERT {alert.Title}: {alert.Message} [{string.Join("|", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}]");
            });
            Application app = new App();
            shell = (Shell)app.MainPage;
            shell.DescendantAdded += (sender, e) => Enable(e.Element);
            Enable(shell);
            shell.SendAppearing();
            Refresh();
        }

        Page CurrentPage()
        {
            ShellSection section = shell.CurrentItem.CurrentItem;
            ((IShellContentController)section.CurrentItem).GetOrCreateContent();
            return shell.CurrentPage;
        }

        /// <summary>
        /// Lays the current page out; a page shown for the first time is named and announced.
        /// </summary>
        void Refresh()
        {
            Page page = CurrentPage();
            if (page != shown)
            {
                shown = page;
                EnableTree(page);
                named = new Dictionary<string, Element>();
                for (Type type = page.GetType(); type != typeof(ContentPage) && type != null; type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(page) is Element element && !named.ContainsKey(field.Name))
                        {
                            named[field.Name] = element;
                            if (element.StyleId == null)
                                element.StyleId = field.Name;
                        }
                    }
                }
                Console.WriteLine($"PAGE {page.Title}");
            }
            // This stub lays the page out only at start and around each command, into a fixed page
            // area, rather than whenever the platform requests a layout.
            page.Layout(PageArea);
            page.ForceLayout();
        }

        void Enable(Element element)
        {
            // On a phone a renderer marks an element as platform-enabled when it creates the
            // native view; this stub marks every element itself, with no native view behind it.
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
        }

        void EnableTree(Element element)
        {
            Enable(element);
            foreach (Element child in ((IElementController)element).LogicalChildren)
                EnableTree(child);
        }

        /// <summary>
        /// One typed touch: tab, tap, type, edit, pick, answer, back or show.
        /// </summary>
        public void Do(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0] : "";
            string name = words.Length > 1 ? words[1] : "";
            string text = words.Length > 2 ? words[2] : "";
            // What follows the command: a tab's title or an alert's button.
            string rest = line.Substring(command.Length).Trim();
            switch (command)
            {
                case "show":
                    Refresh();
                    Show();
                    return;
                case "tab":
                    ShellItem bar = shell.CurrentItem;
                    ShellSection section = bar.Items.FirstOrDefault(s => s.Title == rest);
                    if (section == null)
                        Console.WriteLine("no tab " + rest);
                    else
                        bar.CurrentItem = section;
                    break;
                case "back":
                    if (shell.Navigation.NavigationStack.Count > 1)
                        shell.Navigation.PopAsync();
                    else
                        Console.WriteLine("nothing to go back to");
                    break;
                case "answer":
                    AlertArguments alert = alerts.FirstOrDefault(a => a.Accept == rest || a.Cancel == rest);
                    if (alert == null)
                    {
                        Console.WriteLine("no alert with " + rest);
                        break;
                    }
                    alerts.Remove(alert);
                    alert.SetResult(alert.Accept == rest);
                    break;
                case "tap":
                case "type":
                case "edit":
                case "pick":
                    Refresh();
                    if (!named.TryGetValue(name, out Element element))
                        Console.WriteLine($"no {name} on this page");
                    else if (!Touch(command, element, text))
                        Console.WriteLine($"cannot {command} {name}");
                    break;
                default:
                    Console.WriteLine("unknown: " + line);
                    return;
            }
            Refresh();
        }

        static bool Touch(string command, Element element, string text)
        {
            switch (command)
            {
                case "tap" when element is Button button:
                    ((IButtonController)button).SendPressed();
                    ((IButtonController)button).SendReleased();
                    return true;
                case "tap" when element is Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return true;
                // Every TapGestureRecognizer on the view fires once, whatever its
                // NumberOfTapsRequired, unlike a phone, where a recognizer fires only after that
                // many taps.
                case "tap" when element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    return true;
                case "type" when element is Entry entry:
                    // The whole text is set at once, so TextChanged fires once, not once per
                    // keystroke as when typing on a phone.
                    entry.Text = text;
                    entry.SendCompleted();
                    return true;
                case "edit" when element is Entry entry:
                    entry.Text = text;
                    return true;
                case "type" when element is SfNumericTextBox box:
                    box.Value = text;
                    return true;
                case "pick" when element is Picker picker && picker.Items.Contains(text):
                    picker.SelectedIndex = picker.Items.IndexOf(text);
                    return true;
                case "pick" when element is SfComboBox comboBox:
                    int index = comboBox.DataSource.Cast<object>().Select(item => item.ToString()).ToList().IndexOf(text);
                    if (index < 0)
                        return false;
                    comboBox.SelectedIndex = index;
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Prints the tab bar, the page title and each named control with what it shows, in
        /// screen order: top to bottom, then left to right.
        /// </summary>
        void Show()
        {
            ShellItem bar = shell.CurrentItem;
            Console.WriteLine("TABS " + string.Join(" | ", bar.Items.Select(s => s == bar.CurrentItem ? "[" + s.Title + "]" : s.Title)));
            Console.WriteLine($"PAGE {shown.Title}");
            // Controls whose middles are within a few units of a row's first control share its row.
            var rows = new List<List<KeyValuePair<string, Element>>>();
            double rowMiddle = double.MinValue;
            foreach (var pair in named.OrderBy(pair => Middle(pair.Value).Y))
            {
                if (Middle(pair.Value).Y - rowMiddle > 8)
                {
                    rows.Add(new List<KeyValuePair<string, Element>>());
                    rowMiddle = Middle(pair.Value).Y;
                }
                rows[rows.Count - 1].Add(pair);
            }
            foreach (var pair in rows.SelectMany(row => row.OrderBy(pair => Middle(pair.Value).X)))
                Console.WriteLine($"  {pair.Key}: {Describe(pair.Value)}");
            Console.WriteLine("END");
        }

        static Point Middle(Element element)
        {
            var position = element is VisualElement shown ? new Point(shown.Width / 2, shown.Height / 2) : new Point();
            for (; element is VisualElement visual; element = element.Parent)
                position = position.Offset(visual.X, visual.Y);
            return position;
        }

        static string Describe(Element element)
        {
            switch (element)
            {
                case Label label: return label.Text;
                case Button button: return "[" + button.Text + "]";
                case Entry entry: return entry.Text;
                case Picker picker: return picker.SelectedItem?.ToString() ?? "";
                case Switch toggle: return toggle.IsToggled ? "on" : "off";
                case SfNumericTextBox box: return Convert.ToString(box.Value, CultureInfo.InvariantCulture);
                case SfComboBox comboBox: return comboBox.SelectedItem?.ToString() ?? "";
                case BoxView box: return ColorName(box.BackgroundColor);
                case SKCanvasView canvas: return $"canvas {canvas.Width}x{canvas.Height}";
                default: return element.GetType().Name;
            }
        }

        static string ColorName(Color color) =>
            typeof(Color).GetFields(BindingFlags.Static | BindingFlags.Public)
                .Where(f => f.FieldType == typeof(Color) && (Color)f.GetValue(null) == color)
                .Select(f => f.Name).FirstOrDefault() ?? color.ToHex();
    }
}
