// Part of stubs/Host, the phone: shows the current page as text, each visible element numbered, and finds the element
// that a command names by its number.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using MineTra.Controls;
using Xamarin.Forms;

namespace MineTra.Host
{
    public class ScreenItem
    {
        public int Number;
        public Element Element;
        public string Text;
        public Action Tap;
        public Entry Entry;
        public Xamarin.Forms.Picker Picker;
        public Switch Switch;
    }

    public class Screen
    {
        private readonly List<ScreenItem> m_Items = new List<ScreenItem>();
        private readonly StringBuilder m_Text = new StringBuilder();
        private readonly Dictionary<object, Cell> m_Cells = new Dictionary<object, Cell>();
        private readonly List<Cell> m_ShownCells = new List<Cell>();
        private readonly Action<VisualElement> m_Touch;

        // touch: a finger on an element whose renderer takes touches.
        public Screen(Action<VisualElement> touch)
        {
            m_Touch = touch;
        }

        public IReadOnlyList<ScreenItem> Items => m_Items;

        public ScreenItem Item(int number)
        {
            return m_Items.FirstOrDefault(item => item.Number == number);
        }

        // The page on top: the last modal page, else the current page of the navigation page.
        public static Page CurrentPage()
        {
            var main = Application.Current?.MainPage;
            if (main == null)
                return null;
            var page = main.Navigation.ModalStack.LastOrDefault() ?? main;
            while (page is NavigationPage navigation && navigation.CurrentPage != null)
                page = navigation.CurrentPage;
            return page;
        }

        public string Render()
        {
            m_Items.Clear();
            m_Text.Clear();
            m_ShownCells.Clear();
            var page = CurrentPage();
            if (page == null)
                return "(no page)\n";
            m_Text.AppendLine("== " + Clean(page.Title) + " ==");
            foreach (var toolbarItem in page.ToolbarItems)
                Add(toolbarItem, "menu: " + toolbarItem.Text, () => ((IMenuItemController)toolbarItem).Activate());
            if (page is ContentPage content)
                Walk(content.Content, 0);
            return m_Text.ToString();
        }

        private void Walk(Element element, int depth)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case Label label:
                    var text = Marked(label.TextColor, Clean(label.Text ?? label.FormattedText?.ToString()));
                    if (text.Length > 0)
                        Add(label, text, TapOf(label));
                    return;
                case Button button:
                    Add(button, "[" + Clean(button.Text) + "]", () => ((IButtonController)button).SendClicked());
                    return;
                case Entry entry:
                    var shown = string.IsNullOrEmpty(entry.Text) ? "(" + Clean(entry.Placeholder) + ")" : entry.Text;
                    Add(entry, Marked(entry.TextColor, "entry: " + shown), null).Entry = entry;
                    return;
                case Xamarin.Forms.Picker picker:
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "-";
                    Add(picker, "picker: " + Clean(selected) + " (" + picker.Items.Count + " choices)", null).Picker = picker;
                    return;
                case Switch toggle:
                    Add(toggle, "switch: " + (toggle.IsToggled ? "on" : "off"), null).Switch = toggle;
                    return;
                case ListView list:
                    WalkList(list);
                    return;
                case OxyPlot.Xamarin.Forms.PlotView plot:
                    var points = plot.Model?.Series.OfType<OxyPlot.Series.DataPointSeries>().Sum(series => series.Points.Count) ?? 0;
                    var zoomed = plot.Model?.Axes.Any(axis => !double.IsNaN(View(axis, "ViewMinimum")) || !double.IsNaN(View(axis, "ViewMaximum"))) ?? false;
                    Add(plot, "chart: " + points + " points" + (zoomed ? ", zoomed" : ""), null);
                    return;
            }
            var tap = TapOf(element);
            if (tap != null && element is View view && !(element is Layout && HasOwnTaps(element)))
            {
                var texts = Texts(element).ToList();
                var caption = texts.Count > 0 ? string.Join(" ", texts) : Caption(view);
                Add(element, "[" + caption + "]", tap);
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child, depth + 1);
        }

        private void WalkList(ListView list)
        {
            if (list.ItemsSource == null)
                return;
            int groupIndex = 0;
            IEnumerable groups = list.IsGroupingEnabled ? list.ItemsSource : new[] { list.ItemsSource };
            foreach (var group in groups.Cast<object>().ToList())
            {
                // A group header from GroupDisplayBinding is read as the one property that the
                // binding's Path names, with no converter or string format, unlike a Xamarin.Forms
                // binding, which resolves a dotted path and applies both; a dotted path here finds
                // no property and gives an empty header.
                if (list.IsGroupingEnabled && list.GroupHeaderTemplate != null)
                    foreach (var text in Texts(CellOf(list, list.GroupHeaderTemplate, group)))
                        m_Text.AppendLine("  -- " + text + " --");
                else if (list.IsGroupingEnabled && list.GroupDisplayBinding is Binding display)
                    m_Text.AppendLine("  -- " + Clean(group.GetType().GetProperty(display.Path)?.GetValue(group)?.ToString()) + " --");
                int index = 0;
                foreach (var row in ((IEnumerable)group).Cast<object>().ToList())
                {
                    var cell = CellOf(list, list.ItemTemplate, row);
                    int g = groupIndex, i = index;
                    var caption = string.Join(" | ", Texts(cell));
                    // A row whose view takes its own taps (a control with a command): a finger on the row reaches that
                    // control, and the other such controls inside it (e.g. a menu button) are its row menu.
                    var controls = Commanded(cell).ToList();
                    Action tap = controls.Count > 0 ? () => m_Touch(controls[0]) : (Action)(() => list.NotifyRowTapped(g, i, cell));
                    Add(cell, "row: " + (caption.Length > 0 ? caption : Clean(row.ToString())), tap);
                    foreach (var control in controls.Skip(1))
                        Add(control, "  row menu: " + Caption(control), () => m_Touch(control));
                    foreach (var action in cell.ContextActions)
                        Add(action, "  row menu: " + Clean(action.Text), () => ((IMenuItemController)action).Activate());
                    index++;
                }
                groupIndex++;
            }
        }

        // The visible elements of the page as last rendered, outermost first, the list rows shown included.
        public IEnumerable<VisualElement> Shown()
        {
            return CurrentPage() is ContentPage content ? Shown(content.Content) : Enumerable.Empty<VisualElement>();
        }

        private IEnumerable<VisualElement> Shown(Element element)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                yield break;
            if (element is VisualElement shown)
                yield return shown;
            var children = element is ListView list ? m_ShownCells.Where(cell => cell.Parent == list) : Children(element);
            foreach (var child in children)
                foreach (var inner in Shown(child))
                    yield return inner;
        }

        private Cell CellOf(ListView list, DataTemplate template, object item)
        {
            var cell = NewOrKept(list, template, item);
            m_ShownCells.Add(cell);
            return cell;
        }

        private Cell NewOrKept(ListView list, DataTemplate template, object item)
        {
            if (m_Cells.TryGetValue(item, out var cell) && cell.Parent == list)
                return cell;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, list);
            cell = template?.CreateContent() as Cell ?? new TextCell { Text = item.ToString() };
            cell.Parent = list;
            cell.BindingContext = item;
            m_Cells[item] = cell;
            return cell;
        }

        // The texts shown inside element, in order.
        private IEnumerable<string> Texts(Element element)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                yield break;
            string own = null;
            if (element is Label label)
                own = label.Text ?? label.FormattedText?.ToString();
            else if (element is Button button)
                own = button.Text;
            else if (element is Entry entry)
                own = entry.Text;
            else if (element is TextCell textCell)
                own = textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " " + textCell.Detail);
            else if (element is Switch toggle)
                own = toggle.IsToggled ? "(on)" : "(off)";
            own = Clean(own);
            if (own.Length > 0 && element is Label ownLabel)
                own = Marked(ownLabel.TextColor, own);
            if (own.Length > 0)
                yield return own;
            foreach (var child in Children(element))
                foreach (var text in Texts(child))
                    yield return text;
        }

        // The visible controls with a command inside element, outermost first.
        private static IEnumerable<ContentViewControl> Commanded(Element element)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                yield break;
            if (element is ContentViewControl control && control.Command != null)
                yield return control;
            foreach (var child in Children(element))
                foreach (var inner in Commanded(child))
                    yield return inner;
        }

        // A cell's view, else the element's logical children.
        private static IEnumerable<Element> Children(Element element)
        {
            return element is ViewCell viewCell ? new Element[] { viewCell.View } : ((IElementController)element).LogicalChildren.ToArray();
        }

        private static string Caption(View view)
        {
            if (view is Image image && image.Source is FileImageSource file)
                return "image " + file.File;
            // An icon-only button: the key of its glyph in the app's resources (e.g. "Save").
            if (view is ContentViewControl control && !string.IsNullOrEmpty(control.Icon) && Application.Current != null)
            {
                var key = Application.Current.Resources.Keys.FirstOrDefault(k => Application.Current.Resources[k] as string == control.Icon);
                if (key != null)
                    return "icon " + key;
            }
            return view.GetType().Name;
        }

        private static bool HasOwnTaps(Element element)
        {
            return ((IElementController)element).LogicalChildren.Any(child => child is Button || child is Entry);
        }

        // What a finger on element does: through its renderer where one takes touches, else its command or tap gesture.
        private Action TapOf(Element element)
        {
            if (element is ContentViewControl control && control.Command != null)
                return () => m_Touch(control);
            if (element is XLabs.Forms.Controls.HyperLinkLabel link && link.NavigateCommand != null)
                return () => link.NavigateCommand.Execute(null);
            if (element is View view)
            {
                var gesture = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (gesture != null)
                    return () => SendTapped(gesture, view);
            }
            return null;
        }

        /// <summary>
        /// Where no SendTapped method is found, only the gesture's command runs and its Tapped
        /// event is not raised, unlike Xamarin.Forms, whose SendTapped runs the command and raises
        /// Tapped.
        /// </summary>
        private static void SendTapped(TapGestureRecognizer gesture, View view)
        {
            var method = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null)
                method.Invoke(gesture, new object[] { view });
            else if (gesture.Command?.CanExecute(gesture.CommandParameter) ?? false)
                gesture.Command.Execute(gesture.CommandParameter);
        }

        private ScreenItem Add(Element element, string text, Action tap)
        {
            var item = new ScreenItem { Number = m_Items.Count + 1, Element = element, Text = text, Tap = tap };
            m_Items.Add(item);
            m_Text.AppendLine("[" + item.Number + "] " + text);
            return item;
        }

        // The range an axis shows: its zoom (the axis keeps it to itself), else its set range, else its absolute one.
        public static (double, double) Shown(OxyPlot.Axes.Axis axis)
        {
            double Pick(params double[] values) => values.First(value => !double.IsNaN(value));
            return (Pick(View(axis, "ViewMinimum"), axis.Minimum, axis.AbsoluteMinimum), Pick(View(axis, "ViewMaximum"), axis.Maximum, axis.AbsoluteMaximum));
        }

        private static double View(OxyPlot.Axes.Axis axis, string name)
        {
            return (double)typeof(OxyPlot.Axes.Axis).GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(axis);
        }

        // The app's validity indication: text in its WarningColor (an invalid value's header or input) gets "(!)".
        private static string Marked(Color color, string text)
        {
            object warning = null;
            if (text.Length > 0 && (Application.Current?.Resources.TryGetValue("WarningColor", out warning) ?? false) && warning is Color c && c == color)
                return text + " (!)";
            return text;
        }

        // Text without the glyphs of the icon font (the private use area) and without line breaks.
        public static string Clean(string text)
        {
            if (text == null)
                return string.Empty;
            var clean = new string(text.Where(c => c < '\ue000' || c > '\uf8ff').ToArray());
            return string.Join(" ", clean.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Trim())).Trim();
        }
    }
}
