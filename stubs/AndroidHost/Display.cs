// What the phone's screen shows, as text, and the controls on it that a command can reach.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using StandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace AndroidHost
{
    static class Display
    {
        /// <summary>The pages on screen from the root down through the current pages.</summary>
        public static List<Page> Chain()
        {
            var chain = new List<Page>();
            for (var page = Screen.Root; page != null;)
            {
                chain.Add(page);
                page = page is NavigationPage navigation ? navigation.CurrentPage
                     : page is MultiPage<Page> multi ? multi.CurrentPage
                     : page is FlyoutPage flyout ? flyout.Detail
                     : null;
            }
            return chain;
        }

        public static FlyoutPage OpenMenu(List<Page> chain) => chain.OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented);

        public static Page TopPopup => Screen.Popups().LastOrDefault();

        /// <summary>The page commands reach: the top popup, else the open menu, else the innermost page.</summary>
        public static Page Target(List<Page> chain) => TopPopup ?? OpenMenu(chain)?.Flyout ?? chain.LastOrDefault();

        /// <summary>The toolbar shows the items of the pages on screen (not under a popup or the menu).</summary>
        public static List<ToolbarItem> Toolbar(List<Page> chain)
        {
            if (TopPopup != null || OpenMenu(chain) != null)
                return new List<ToolbarItem>();
            return chain.SelectMany(p => p.ToolbarItems).ToList();
        }

        /// <summary>The visible elements under root in order; a hidden element hides what it
        /// holds, and list rows are not walked (they are printed from their template).</summary>
        public static IEnumerable<Element> Visible(Element root)
        {
            // Only IsVisible hides an element here. An element with zero opacity or zero size, or
            // one scrolled or clipped out of view, is still walked and printed, though a real
            // screen would not show it.
            if (root is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return root;
            if (root is ListView)
                yield break;
            foreach (var child in ((IElementController)root).LogicalChildren.ToList())
                foreach (var element in Visible(child))
                    yield return element;
        }

        /// <summary>The control's name: its x:Name, else the name of the page field holding it.</summary>
        public static string Name(Element element)
        {
            if (element.StyleId != null)
                return element.StyleId;
            for (var owner = element.Parent; owner != null; owner = owner.Parent)
            {
                if (!(owner is Page))
                    continue;
                for (var type = owner.GetType(); type != null && type.Assembly != typeof(Page).Assembly; type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(owner) == element)
                            return field.Name;
            }
            return null;
        }

        public static bool IsEnabled(Element element)
        {
            if (element is MenuItem item)
                return item.IsEnabled;
            for (var e = element; e != null; e = e.Parent)
                if (e is VisualElement visual && !visual.IsEnabled)
                    return false;
            return true;
        }

        public static TapGestureRecognizer Tap(Element element)
        {
            return (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
        }

        public static string Source(ImageSource source)
        {
            return source is FileImageSource file ? file.File : source?.ToString();
        }

        public static string Render()
        {
            var text = new StringBuilder();
            var chain = Chain();
            if (chain.Count == 0)
                return "(nothing on screen)\n";
            text.AppendLine("== " + string.Join(" > ", chain.Select(Describe)) + " ==");
            foreach (var multi in chain.OfType<MultiPage<Page>>())
                text.AppendLine("tabs: " + string.Join(" | ", multi.Children.Select((c, i) => $"{i}{(c == multi.CurrentPage ? "*" : "")} {c.Title}")));
            var menu = OpenMenu(chain);
            if (menu != null)
            {
                text.AppendLine("-- menu " + Describe(menu.Flyout) + " --");
                Controls(menu.Flyout, text);
            }
            else
            {
                var toolbar = Toolbar(chain);
                if (toolbar.Count > 0)
                    text.AppendLine("toolbar: " + string.Join(" ", toolbar.Select(t => $"[{t.Text ?? Source(t.IconImageSource)}{(t.IsEnabled ? "" : " disabled")}]")));
                Controls(chain.Last(), text);
            }
            var popup = TopPopup;
            if (popup != null)
            {
                text.AppendLine("-- popup " + Describe(popup) + " --");
                Controls(popup, text);
            }
            foreach (var dialog in Screen.Dialogs)
                text.AppendLine(DescribeDialog(dialog));
            return text.ToString();
        }

        static string Describe(Page page)
        {
            var text = page.GetType().Name;
            if (!string.IsNullOrEmpty(page.Title))
                text += $" \"{page.Title}\"";
            if (page is NavigationPage navigation && navigation.Navigation.NavigationStack.Count > 1)
                text += $" [{navigation.Navigation.NavigationStack.Count}]";
            return text;
        }

        static string DescribeDialog(object dialog)
        {
            string Button(string b) => b == null ? "" : $" [{b}]";
            switch (dialog)
            {
                case AlertArguments alert:
                    return $"alert: \"{alert.Title}\" \"{Flat(alert.Message)}\"{Button(alert.Accept)}{Button(alert.Cancel)}";
                case PromptArguments prompt:
                    return $"prompt: \"{prompt.Title}\" \"{Flat(prompt.Message)}\"{Button(prompt.Accept)}{Button(prompt.Cancel)} text \"{prompt.InitialValue}\"";
                case ActionSheetArguments sheet:
                    return $"sheet: \"{sheet.Title}\"" + string.Concat((sheet.Buttons ?? Enumerable.Empty<string>()).Select(Button))
                        + (sheet.Destruction == null ? "" : $" destroy [{sheet.Destruction}]") + (sheet.Cancel == null ? "" : $" cancel [{sheet.Cancel}]");
                default:
                    return dialog.ToString();
            }
        }

        static void Controls(Page page, StringBuilder text)
        {
            foreach (var element in Visible(page))
            {
                var line = Line(element);
                if (line != null)
                    text.AppendLine(line);
                if (element is ListView list)
                    foreach (var row in Rows(list))
                        text.AppendLine("  " + row);
            }
        }

        static string Flat(string text) => text?.Replace("\r\n", "\\n").Replace("\n", "\\n");

        /// <summary>The label's text; a label showing only icon-font glyphs (private use
        /// characters) shows no text.</summary>
        static string LabelText(Label label)
        {
            var text = label.FormattedText?.ToString() ?? label.Text;
            // A real device draws private-use characters with the label's icon font. Here such a
            // label counts as empty, so Line drops it unless it has a name or a tap gesture.
            return text != null && text.All(c => c >= '\uE000' && c <= '\uF8FF') ? "" : Flat(text);
        }

        static string Line(Element element)
        {
            var name = Name(element) is string n ? " " + n : "";
            var off = IsEnabled(element) ? "" : " [disabled]";
            var tap = Tap(element) != null ? " [tap]" : "";
            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    return string.IsNullOrEmpty(text) && name == "" && tap == "" ? null : $"label{name}: {text}{tap}";
                case Button button:
                    return $"button{name}: {button.Text}{off}";
                case Entry entry:
                    return $"entry{name}: \"{entry.Text}\"" + (string.IsNullOrEmpty(entry.Placeholder) ? "" : $" ({entry.Placeholder})") + (entry.IsPassword ? " password" : "") + off;
                case Editor editor:
                    return $"editor{name}: \"{Flat(editor.Text)}\"" + (string.IsNullOrEmpty(editor.Placeholder) ? "" : $" ({editor.Placeholder})") + off;
                case Picker picker:
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                    return $"picker{name}: \"{selected}\" [{string.Join(" | ", picker.Items)}]" + (string.IsNullOrEmpty(picker.Title) ? "" : $" ({picker.Title})") + off;
                case CheckBox check:
                    return $"checkbox{name}: {(check.IsChecked ? "[x]" : "[ ]")}{off}";
                case Switch toggle:
                    return $"switch{name}: {(toggle.IsToggled ? "on" : "off")}{off}";
                case ListView list:
                    return $"list{name}: {Items(list).Count} rows" + (list.IsRefreshing ? " [refreshing]" : "") + off;
                case ActivityIndicator spinner:
                    return spinner.IsRunning ? $"busy{name}" : null;
                case ZXingScannerView scanner:
                    return $"scanner{name}: {(scanner.IsScanning ? "scanning" : "off")}";
                case Image image:
                    return tap == "" ? null : $"image{name}: {Source(image.Source)}{tap}{off}";
                case View view when tap != "":
                    return $"tap: {TapName(view)}{off}";
                default:
                    return null;
            }
        }

        /// <summary>What a tappable area is called: its name, else the first name, text or image
        /// inside it.</summary>
        static string TapName(View view)
        {
            foreach (var element in Visible(view))
            {
                if (Name(element) is string name)
                    return name;
                if (element is Label label && !string.IsNullOrEmpty(label.Text))
                    return label.Text;
                if (element is Image image && image.Source != null)
                    return Source(image.Source);
            }
            return view.GetType().Name;
        }

        public static List<object> Items(ListView list)
        {
            return (list.ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
        }

        /// <summary>Each row built from the list's ItemTemplate: the texts it shows.</summary>
        static IEnumerable<string> Rows(ListView list)
        {
            var items = Items(list);
            for (int i = 0; i < items.Count; i++)
                yield return $"{i}: {RowText(list, items[i])}";
        }

        static string RowText(ListView list, object item)
        {
            var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
            // Every render builds a fresh cell from the template for each item, so all rows print.
            // A real list's renderer creates cells only for rows scrolled into view.
            var content = template?.CreateContent();
            var cell = content as Cell ?? (content is View view ? new ViewCell { View = view } : null);
            if (cell == null)
                return item?.ToString();
            cell.BindingContext = item;
            cell.Parent = list;
            try
            {
                IEnumerable<string> parts;
                if (cell is TextCell textCell)
                    parts = new[] { textCell.Text, textCell.Detail };
                else if (cell is ViewCell viewCell && viewCell.View != null)
                    parts = Visible(viewCell.View).Select(RowPart);
                else
                    parts = new[] { item?.ToString() };
                return string.Join(" | ", parts.Where(p => !string.IsNullOrEmpty(p)));
            }
            finally
            {
                cell.Parent = null;
            }
        }

        static string RowPart(Element element)
        {
            switch (element)
            {
                case Label label: return LabelText(label);
                case CheckBox check: return check.IsChecked ? "[x]" : "[ ]";
                case Button button: return $"({button.Text})";
                case Entry entry: return $"\"{entry.Text}\"";
                default: return null;
            }
        }
    }
}
