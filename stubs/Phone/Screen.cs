// Stand-in for the phone's screen: the visible elements of the page, its app bar, open popups,
// toasts and the browser task, as lines of text; and the elements a tap can reach.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace Phone
{
    internal static class Screen
    {
        internal const string End = "----";

        /// <summary>Something on the screen that a tap reaches.</summary>
        private class Target
        {
            public string Label;
            public string Name;
            public Action Tap;
        }

        private static List<Target> targets = new List<Target>();

        internal static string Render()
        {
            var sb = new StringBuilder();
            targets = new List<Target>();
            var frame = PhoneApplicationFrame.Current;
            var page = frame?.Page;
            sb.AppendLine("page: " + frame?.CurrentSource);
            if (page != null) Walk(page, sb, 1);
            if (page?.ApplicationBar is ApplicationBar bar && bar.IsVisible)
            {
                if (bar.Buttons.Count > 0) sb.AppendLine("appbar: " + string.Join("  ", bar.Buttons.Cast<ApplicationBarMenuItem>().Select(Item)));
                if (bar.MenuItems.Count > 0) sb.AppendLine("menu: " + string.Join("  ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(Item)));
            }
            foreach (var p in Popup.Open.ToList())
            {
                sb.AppendLine("popup:");
                Walk(p, sb, 1);
            }
            if (PerformanceProgressBar.Running.Count > 0) sb.AppendLine("progress bar: loading");
            foreach (var t in ToastPrompt.Shown) sb.AppendLine("toast: " + t);
            ToastPrompt.Shown.Clear();
            foreach (var u in WebBrowserTask.Opened) sb.AppendLine("web browser: " + u);
            WebBrowserTask.Opened.Clear();
            sb.Append(End);
            return sb.ToString();
        }

        private static string Item(ApplicationBarMenuItem i)
        {
            targets.Add(new Target { Label = i.Text, Tap = i.Press });
            return "[" + i.Text + "]" + (i.IsEnabled ? string.Empty : "(off)");
        }

        private static void Line(StringBuilder sb, int depth, string text)
        {
            if (!string.IsNullOrWhiteSpace(text)) sb.Append(' ', depth * 2).AppendLine(text.Trim());
        }

        private static void Walk(DependencyObject d, StringBuilder sb, int depth)
        {
            if (d is UIElement u && u.Visibility == Visibility.Collapsed) return;
            switch (d)
            {
                case TextBlock t:
                    Line(sb, depth, t.Text);
                    return;
                case TextBox tb:
                    Line(sb, depth, "textbox " + tb.Name + ": " + tb.Text);
                    return;
                case PasswordBox pb:
                    Line(sb, depth, "passwordbox " + pb.Name + ": " + new string('*', pb.Password.Length));
                    return;
                case ToggleButton tg:
                    var label = Text(tg.Content);
                    targets.Add(new Target { Label = label, Name = tg.Name, Tap = () => Press(tg) });
                    Line(sb, depth, (tg.IsChecked == true ? "(x) " : "( ) ") + label);
                    return;
                case ButtonBase b:
                    var text = Text(b.Content);
                    targets.Add(new Target { Label = text, Name = b.Name, Tap = () => Press(b) });
                    Line(sb, depth, "[" + text + "]" + (b.IsEnabled ? string.Empty : "(off)"));
                    return;
                case Image img:
                    var name = img.Name ?? "image " + img.Tag;
                    if (img.HasTapHandler) targets.Add(new Target { Label = name, Name = img.Name, Tap = img.RaiseTap });
                    Line(sb, depth, "[" + name + (double.IsNaN(img.Width) ? string.Empty : " " + img.Width + "x" + img.Height) + "]");
                    return;
                case Pivot pv:
                    if (pv.Title != null) Line(sb, depth, Text(pv.Title));
                    var headers = pv.Items.Cast<object>().Select((item, i) =>
                    {
                        var h = Text((item as PivotItem)?.Header);
                        targets.Add(new Target { Label = h, Tap = () => pv.SelectedIndex = i });
                        return i == pv.SelectedIndex ? "<" + h + ">" : h;
                    }).ToList();
                    Line(sb, depth, "pivot: " + string.Join(" | ", headers));
                    if (pv.SelectedItem is PivotItem sel) Walk(sel, sb, depth + 1);
                    return;
                case Selector list:
                    for (var i = 0; i < list.Containers.Count; i++)
                    {
                        var c = list.Containers[i];
                        var index = i;
                        var inner = new StringBuilder();
                        Walk(c, inner, 0);
                        targets.Add(new Target { Label = Text(c), Tap = () => list.SelectedIndex = index });
                        Line(sb, depth, "- " + inner.ToString().Trim().Replace("\n", "\n" + new string(' ', depth * 2 + 2)));
                    }
                    return;
                case Paragraph para:
                    var line = new StringBuilder();
                    Inlines(para.Inlines, line, sb, depth);
                    Line(sb, depth, line.ToString());
                    return;
            }
            foreach (var c in d.LogicalChildren().ToList()) Walk(c, sb, depth + (d is ItemsControl ? 1 : 0));
        }

        /// <summary>Runs of text on one line: **bold**, _italic_, [link]; a line break or a block starts a new line.</summary>
        private static void Inlines(IEnumerable<Inline> inlines, StringBuilder line, StringBuilder sb, int depth)
        {
            foreach (var i in inlines)
            {
                switch (i)
                {
                    case Run r:
                        var text = r.Text;
                        if (r.FontWeight.ToString() == "Bold") text = "**" + text + "**";
                        if (r.FontStyle.ToString() == "Italic") text = "_" + text + "_";
                        if (r.Foreground != null) text = "「" + text + "」";
                        line.Append(text);
                        break;
                    case LineBreak _:
                        Line(sb, depth, line.ToString());
                        line.Clear();
                        break;
                    case Hyperlink h:
                        var link = new StringBuilder();
                        Inlines(h.Inlines, link, sb, depth);
                        targets.Add(new Target { Label = link.ToString(), Tap = h.OnClick });
                        line.Append("[" + link + "]");
                        break;
                    case Span s:
                        Inlines(s.Inlines, line, sb, depth);
                        break;
                    case InlineUIContainer ui:
                        Line(sb, depth, line.ToString());
                        line.Clear();
                        if (ui.Child != null) Walk(ui.Child, sb, depth + 1);
                        break;
                }
            }
        }

        private static void Press(ButtonBase b)
        {
            if (b.IsEnabled) b.OnClick();
        }

        /// <summary>The text that an element or a content value shows, on one line.</summary>
        private static string Text(object content)
        {
            if (content == null) return string.Empty;
            if (!(content is DependencyObject d)) return content.ToString();
            var sb = new StringBuilder();
            var saved = targets;
            targets = new List<Target>();
            Walk(d, sb, 0);
            targets = saved;
            return string.Join(" ", sb.ToString().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && l != End));
        }

        internal static string Tap(string what)
        {
            Render();
            var t = targets.FirstOrDefault(x => x.Label == what) ?? targets.FirstOrDefault(x => x.Name == what)
                    ?? targets.FirstOrDefault(x => x.Label != null && x.Label.Contains(what));
            if (t == null) return "nothing to tap: " + what;
            t.Tap();
            return null;
        }

        /// <summary>A named element of the page or of an open popup.</summary>
        internal static FrameworkElement Find(string name)
        {
            var roots = Popup.Open.Cast<DependencyObject>().Reverse().Concat(new[] { PhoneApplicationFrame.Current?.Page });
            foreach (var r in roots.Where(r => r != null))
            {
                var found = (r as FrameworkElement)?.Name == name ? r : r.Descendants().OfType<FrameworkElement>().FirstOrDefault(e => e.Name == name);
                if (found != null) return (FrameworkElement)found;
            }
            return null;
        }
    }
}
