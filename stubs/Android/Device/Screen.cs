// Stands in for the phone's screen and the finger on it: the top page's title and its visible elements in tree order,
// one a line (labels' text, [button], <entry name: text or placeholder>, (switch: on/off), (picker: selection),
// list rows through their templates, [ad] for a banner), then the popups over the page and the open alert, action
// sheet or prompt; and the elements a command names, found by x:Name or by the text they show.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MarcTron.Plugin.Controls;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfPicker.XForms;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using FormsApplication = Xamarin.Forms.Application;

namespace FitMate.Device
{
    sealed class Screen
    {
        readonly Page page;
        readonly List<(Element Element, bool Enabled)> pageElements = new List<(Element, bool)>();
        readonly List<List<(Element Element, bool Enabled)>> popups = new List<List<(Element, bool)>>();

        public Screen()
        {
            page = FormsApplication.Current?.VisiblePage;
            while (page is NavigationPage navigationPage)
                page = navigationPage.CurrentPage;
            // Unlike a real screen, every element whose IsVisible is true is collected, whatever
            // its size, position or scroll offset, so off-screen rows and fields are listed and
            // can be tapped.
            if (page != null)
                Collect(page, true, pageElements);
            foreach (var popup in SfPopupLayout.Floating)
            {
                var elements = new List<(Element, bool)>();
                Collect(popup, true, elements);
                popups.Add(elements);
            }
        }

        // What a finger reaches: the popups first, then the page.
        IEnumerable<(Element Element, bool Enabled)> Reachable => popups.AsEnumerable().Reverse().SelectMany(p => p).Concat(pageElements);

        public bool Busy => Reachable.Any(e => e.Element is ActivityIndicator indicator && indicator.IsRunning);

        public string Text(bool onScreen)
        {
            var text = new StringBuilder();
            text.AppendLine(new string('-', 40));
            if (!onScreen)
                return text.AppendLine("(the app is not on screen)").ToString();
            var name = page?.GetType().Name ?? "no page";
            text.AppendLine(string.IsNullOrEmpty(page?.Title) ? $"# ({name})" : $"# {page.Title} ({name})");
            Lines(pageElements, text);
            foreach (var popup in popups)
            {
                text.AppendLine("-- popup");
                Lines(popup, text);
            }
            var alert = Alert.Current;
            if (alert != null)
            {
                text.AppendLine(alert.IsPrompt ? "-- prompt" : "-- alert");
                foreach (var line in new[] { alert.Title, alert.Message }.Where(line => !string.IsNullOrEmpty(line)))
                    text.AppendLine(line);
                if (alert.IsPrompt)
                    text.AppendLine($"<prompt: {alert.Text}>");
                foreach (var button in alert.Buttons.Append(alert.Cancel).Where(button => button != null))
                    text.AppendLine($"[{button}]");
            }
            return text.ToString();
        }

        public string Tap(string target, Action<Action> call)
        {
            if (target.StartsWith("[") && target.EndsWith("]"))
                target = target.Substring(1, target.Length - 2);
            var found = Taps(target);
            // "name n": the n-th element of that name, e.g. a button repeated in each row of a list
            var space = target.LastIndexOf(' ');
            if (found.Count == 0 && space > 0 && int.TryParse(target.Substring(space + 1), out var n) && n >= 1)
                found = Taps(target.Substring(0, space)).Skip(n - 1).ToList();
            if (found.Count == 0)
                return $"Nothing to tap: \"{target}\".";
            if (!found[0].Enabled)
                return $"\"{target}\" is disabled.";
            // A real tap hits whatever is under the finger. Here the first match in
            // popup-then-page order gets it, and a disabled match returns a message where a device
            // would do nothing.
            call(found[0].Tap);
            return null;
        }

        List<(Action Tap, bool Enabled)> Taps(string name) => Reachable.Where(e => Keys(e.Element).Contains(name))
            .Select(e => (Tap: TapAction(e.Element), e.Enabled)).Where(t => t.Tap != null).ToList();

        public string Type(string command, Action<Action> call)
        {
            var (input, text) = Find<InputView>(command, view => new[] { view.StyleId, view.Placeholder });
            if (input == null)
                return $"No entry: \"{command}\".";
            // The whole text is set in one assignment, so TextChanged fires once rather than once
            // per keystroke as typing on a device would.
            call(() => input.Text = text);
            return null;
        }

        public string Pick(string command, Action<Action> call)
        {
            var (view, text) = Find<View>(command, v => v is Picker || v is SfPicker ? new[] { v.StyleId } : new string[0]);
            if (view is Picker picker)
            {
                var item = picker.ItemsSource?.Cast<object>().FirstOrDefault(i => i?.ToString() == text);
                if (item == null)
                    return $"No item \"{text}\" in {picker.StyleId}.";
                call(() => picker.SelectedItem = item);
                return null;
            }
            if (view is SfPicker sfPicker)
            {
                var before = sfPicker.SelectedItem;
                string error = null;
                call(() =>
                {
                    try
                    {
                        sfPicker.Pick(text);
                    }
                    catch (ArgumentException ex) when (sfPicker.SelectedItem == before)
                    {
                        error = ex.Message + ".";
                    }
                });
                return error;
            }
            return $"No picker: \"{command}\".";
        }

        public string Toggle(string name, Action<Action> call)
        {
            var (view, rest) = Find<View>(name, v => v is Switch || v is CheckBox ? new[] { v.StyleId } : new string[0]);
            if (view == null || rest != "")
                return $"No switch: \"{name}\".";
            if (view is Switch toggle)
                call(() => toggle.IsToggled = !toggle.IsToggled);
            else if (view is CheckBox box)
                call(() => box.IsChecked = !box.IsChecked);
            return null;
        }

        static void Collect(Element element, bool enabled, List<(Element, bool)> elements)
        {
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible)
                    return;
                enabled &= visual.IsEnabled;
            }
            elements.Add((element, enabled));
            foreach (var child in element.LogicalChildren.ToList())
            {
                if (child != null)
                    Collect(child, enabled, elements);
            }
        }

        static void Lines(List<(Element Element, bool Enabled)> elements, StringBuilder text)
        {
            foreach (var (element, enabled) in elements)
            {
                var line = Describe(element);
                if (line != null)
                    text.AppendLine(enabled || element is Label ? line : line + " (disabled)");
            }
        }

        static string Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    return string.IsNullOrEmpty(label.Text) ? null : label.Text;
                case Button button:
                    return $"[{ButtonName(button)}]";
                case ImageButton imageButton:
                    return $"[{imageButton.StyleId ?? File(imageButton.Source)}]";
                case InputView input:
                    var value = string.IsNullOrEmpty(input.Text) ? (input.StyleId == null ? "" : input.Placeholder)
                        : input is Entry entry && entry.IsPassword ? new string('*', input.Text.Length) : input.Text;
                    return $"<{input.StyleId ?? input.Placeholder}: {value}>";
                case Switch toggle:
                    return $"({toggle.StyleId ?? "switch"}: {(toggle.IsToggled ? "on" : "off")})";
                case CheckBox box:
                    return $"({box.StyleId ?? "checkbox"}: {(box.IsChecked ? "on" : "off")})";
                case Picker picker:
                    return $"({picker.StyleId ?? "picker"}: {picker.SelectedItem ?? "-"})";
                case SfPicker sfPicker:
                    var selected = sfPicker.SelectedItem is IEnumerable items && !(sfPicker.SelectedItem is string)
                        ? string.Join(" ", items.Cast<object>()) : sfPicker.SelectedItem ?? "-";
                    return $"({sfPicker.StyleId ?? "picker"}: {selected})";
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "(busy)" : null;
                case MTAdView _:
                case MtAdmobBannerView _:
                    return "[ad]";
                case ChartSeries series:
                    return "(chart: " + string.Join(", ", series.Points.Select(point => point.Key + " " + point.Value)) + ")";
                case ProgressBarBase progressBar:
                    return $"(progress: {progressBar.Progress})";
                default:
                    return null;
            }
        }

        // A button without text (an image button) goes by its x:Name, else its image.
        static string ButtonName(Button button)
            => !string.IsNullOrEmpty(button.Text) ? button.Text : button.StyleId ?? File(button.Image) ?? File(button.GetType().GetProperty("Source")?.GetValue(button) as ImageSource) ?? "button";

        static string File(ImageSource source) => (source as FileImageSource)?.File;

        // The names a command may use for an element: its x:Name and what it shows.
        static IEnumerable<string> Keys(Element element)
        {
            yield return element.StyleId;
            switch (element)
            {
                case Label label:
                    yield return label.Text;
                    break;
                case Button button:
                    yield return button.Text;
                    yield return ButtonName(button);
                    break;
                case ImageButton imageButton:
                    yield return File(imageButton.Source);
                    break;
            }
        }

        // What a tap on the element does: the nearest button, tap gesture or list row holding it.
        static Action TapAction(Element element)
        {
            for (var holder = element; holder != null && !(holder is Page); holder = holder.Parent)
            {
                switch (holder)
                {
                    case Button button:
                        // Unlike a real touch, only SendClicked is called, with no SendPressed or
                        // SendReleased, so Pressed and Released handlers never run.
                        return button.SendClicked;
                    case ImageButton imageButton:
                        return imageButton.SendClicked;
                    case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                        return () =>
                        {
                            foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                                recognizer.SendTapped(view);
                        };
                    case Cell cell when cell.Parent is ListView list:
                        return () => list.SendItemTapped(cell.BindingContext);
                }
            }
            return null;
        }

        // The element whose name the command starts with (the longest such name), and the rest of the command.
        (T, string) Find<T>(string command, Func<T, IEnumerable<string>> keys) where T : Element
        {
            // Only enabled elements match, so a command naming a disabled entry or picker reports
            // that none was found rather than being silently ignored as on a device.
            var found = Reachable.Where(e => e.Enabled).Select(e => e.Element).OfType<T>()
                .SelectMany(element => keys(element).Where(key => !string.IsNullOrEmpty(key) && (command == key || command.StartsWith(key + " ")))
                    .Select(key => (element, key)))
                .OrderByDescending(match => match.key.Length).FirstOrDefault();
            return found.element == null ? (null, null) : (found.element, command.Substring(found.key.Length).Trim());
        }
    }
}
