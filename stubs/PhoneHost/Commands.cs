/*
 * Phone stand-in (a device stand-in): the typed commands (tap, type, check, pick, item, slide, menu, back, open,
 * network, sleep, resume, show, quit), run on the main thread against what the screen shows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace PhoneHost
{
    public partial class Phone
    {
        // A thing a command can act on: the names it answers to and what acting on it does (returns a message or null).
        class Target
        {
            public string[] Names;
            public Func<string, string> Act;
        }

        string Execute(string command)
        {
            var space = command.IndexOf(' ');
            var verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            try
            {
                var screen = new Screen(Root, dialogs.LastOrDefault());
                if (screen.Dialog != null && !new[] { "tap", "type", "back", "show", "wait", "network", "sleep", "resume", "open", "quit" }.Contains(verb))
                    return "? a dialog is open: tap one of its buttons";
                switch (verb)
                {
                    case "show":
                        return null;
                    case "tap":
                        return Pick(TapTargets(screen), rest, screen.Lines.Any(l => Score(l.Text, rest) > 0) ? "nothing happens on tapping" : "nothing to tap called");
                    case "item":
                        return Pick(screen.Lines.Where(l => l.Row != null).GroupBy(l => l.Row)
                            .Select(g => new Target { Names = new[] { string.Join(" | ", g.Select(l => l.Text)) }, Act = _ => TapRow(g.Key, g.First().Element) }), rest, "no list row with");
                    case "type":
                        if (screen.Dialog?.IsPrompt == true)
                        {
                            var prefix = screen.Dialog.Placeholder ?? "input";
                            screen.Dialog.Input = rest.StartsWith(prefix + " ", StringComparison.OrdinalIgnoreCase) ? rest.Substring(prefix.Length + 1) : rest;
                            return null;
                        }
                        return Split(FieldTargets(screen, e => e is Entry || e is Editor || e is SearchBar || e is EntryCell), rest, "no field called");
                    case "pick":
                        return Split(FieldTargets(screen, e => e is Picker || e is DatePicker || e is TimePicker), rest, "no picker called");
                    case "slide":
                        return Split(FieldTargets(screen, e => e is Slider || e is Stepper), rest, "no slider called");
                    case "check":
                        return Pick(CheckTargets(screen), rest, "no check box or switch for");
                    case "menu":
                        var menu = shown.OfType<FlyoutPage>().LastOrDefault();
                        if (menu == null)
                            return "? this screen has no side menu";
                        menu.IsPresented = !menu.IsPresented;
                        return null;
                    case "back":
                        return Back(screen);
                    case "open":
                        App.SendOnAppLinkRequestReceived(new Uri(rest));
                        return null;
                    case "network":
                        SetNetwork(rest.ToLowerInvariant() != "off");
                        return null;
                    case "sleep":
                        App.SendSleep();
                        return null;
                    case "resume":
                        App.SendResume();
                        return null;
                    case "quit":
                        // A phone sends the app to sleep before closing it, which saves its properties.
                        App.SendSleep();
                        Quitting = true;
                        return null;
                    default:
                        return "? unknown command '" + verb + "' (show, tap, type, check, pick, item, slide, menu, back, open, network, sleep, resume, wait, quit)";
                }
            }
            catch (Exception e)
            {
                Report(e);
                return null;
            }
        }

        static int Score(string have, string want)
        {
            if (string.IsNullOrWhiteSpace(have))
                return 0;
            have = have.Trim();
            if (have == want)
                return 3;
            if (string.Equals(have, want, StringComparison.OrdinalIgnoreCase))
                return 2;
            return have.IndexOf(want, StringComparison.OrdinalIgnoreCase) >= 0 ? 1 : 0;
        }

        // The target whose name fits best (exact, then any case, then a part of it); the first shown wins a tie.
        static Target Best(IEnumerable<Target> targets, string want, int least = 1)
        {
            Target best = null;
            int bestScore = least - 1;
            foreach (var target in targets)
            {
                var score = target.Names.Select(n => Score(n, want)).DefaultIfEmpty(0).Max();
                if (score > bestScore)
                {
                    best = target;
                    bestScore = score;
                }
            }
            return best;
        }

        static string Pick(IEnumerable<Target> targets, string want, string missing)
        {
            var target = want.Length == 0 ? null : Best(targets, want);
            return target == null ? "? " + missing + " '" + want + "'" : target.Act(null);
        }

        // "FIELD VALUE" where FIELD may have spaces: a quoted field, else the longest leading words that name a field.
        static string Split(List<Target> targets, string rest, string missing)
        {
            if (rest.StartsWith("\""))
            {
                var end = rest.IndexOf('"', 1);
                var field = end < 0 ? rest.Substring(1) : rest.Substring(1, end - 1);
                var target = Best(targets, field);
                return target == null ? "? " + missing + " '" + field + "'" : target.Act(end < 0 ? "" : rest.Substring(end + 1).Trim());
            }
            var words = rest.Split(' ');
            foreach (var least in new[] { 2, 1 })
            {
                for (int n = words.Length; n >= 1; n--)
                {
                    var target = Best(targets, string.Join(" ", words.Take(n)), least);
                    if (target != null)
                        return target.Act(string.Join(" ", words.Skip(n)));
                }
            }
            return "? " + missing + " '" + words[0] + "'";
        }

        static string[] Names(Element e, params string[] more) => more.Append(e.StyleId).Append(e.AutomationId).Where(n => n != null).ToArray();

        List<Target> TapTargets(Screen screen)
        {
            var targets = new List<Target>();
            if (screen.Dialog != null)
            {
                foreach (var button in screen.Dialog.Buttons)
                    targets.Add(new Target { Names = new[] { button.Text }, Act = _ => Answer(screen.Dialog, button.Answer) });
                return targets;
            }
            foreach (var line in screen.Lines.Where(l => l.Element is Button))
            {
                var button = (Button)line.Element;
                targets.Add(new Target { Names = Names(button, button.Text), Act = _ => Click(button) });
            }
            // The video call's own control (a device stand-in): ending the call.
            foreach (var line in screen.Lines.Where(l => l.Element is Xamarin.Forms.Clinical6.UI.Controls.VideoCallView))
                targets.Add(new Target { Names = new[] { "End call" }, Act = _ => { ((Xamarin.Forms.Clinical6.UI.Controls.VideoCallView)line.Element).SendEnded(); return null; } });
            // A consent's signing page is closed as the signer would close it.
            foreach (var line in screen.Lines.Where(l => l.Element is Xamarin.Forms.Clinical6.UI.Controls.CustomWebView))
                targets.Add(new Target { Names = new[] { "Close page" }, Act = _ => { ((Xamarin.Forms.Clinical6.UI.Controls.CustomWebView)line.Element).IsClosing = true; return null; } });
            foreach (var item in screen.Toolbar)
                targets.Add(new Target { Names = Names(item, item.Text), Act = _ => Activate(item) });
            if (screen.Tabs != null)
            {
                var tabs = screen.Tabs;
                foreach (var page in tabs.Children)
                    targets.Add(new Target { Names = new[] { page.Title }, Act = _ => { tabs.CurrentPage = page; return null; } });
            }
            foreach (var line in screen.Lines.Concat(screen.Elements).Where(l => !(l.Element is Button)))
            {
                var spans = line.Element is Label label && label.FormattedText != null
                    ? label.FormattedText.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()).ToList() : new List<Span>();
                foreach (var span in spans)
                    targets.Add(new Target { Names = new[] { span.Text }, Act = _ => TapGesture(span.GestureRecognizers, (View)line.Element) });
                if (line.Row != null || FindGesture(line.Element, null) != null)
                    targets.Add(new Target { Names = Names(line.Element, line.Text), Act = _ => TapElement(line) });
            }
            return targets;
        }

        List<Target> FieldTargets(Screen screen, Func<Element, bool> kind)
        {
            return screen.Elements.Where(l => kind(l.Element)).Select(l =>
            {
                var e = l.Element;
                var title = e is Entry entry ? entry.Placeholder : e is Editor editor ? editor.Placeholder : e is SearchBar search ? search.Placeholder
                    : e is EntryCell cell ? cell.Label ?? cell.Placeholder : e is Picker picker ? picker.Title : null;
                return new Target { Names = Names(e, LabelsBefore(screen, e).Append(title).ToArray()), Act = value => SetValue(e, value) };
            }).ToList();
        }

        // The texts of the labels shown between the previous field and the element (a field's title and prompt).
        static string[] LabelsBefore(Screen screen, Element element)
        {
            var before = screen.Elements.Take(Math.Max(0, screen.Elements.FindIndex(l => l.Element == element))).Select(l => l.Element).Reverse();
            return before.TakeWhile(e => !(e is InputView || e is Picker || e is DatePicker || e is TimePicker || e is Slider || e is ListView))
                .OfType<Label>().Where(l => !string.IsNullOrWhiteSpace(l.Text)).Select(l => l.Text).ToArray();
        }

        IEnumerable<Target> CheckTargets(Screen screen)
        {
            var toggles = screen.Elements.Where(l => l.Element is CheckBox || l.Element is Switch || l.Element is SwitchCell).ToList();
            foreach (var toggle in toggles)
                yield return new Target { Names = Names(toggle.Element, (toggle.Element as SwitchCell)?.Text), Act = _ => Touch(toggle) };
            // A check box next to a label: the first one in the label's row or parent, else one level further up.
            foreach (var line in screen.Lines.Where(l => l.Element is Label))
            {
                var near = toggles.FirstOrDefault(t => line.Row != null && t.Row == line.Row)
                    ?? toggles.FirstOrDefault(t => IsInside(t.Element, line.Element.Parent))
                    ?? toggles.FirstOrDefault(t => IsInside(t.Element, line.Element.Parent?.Parent));
                if (near != null)
                    yield return new Target { Names = new[] { line.Text }, Act = _ => Touch(near) };
            }
        }

        // A touch on an input-transparent check box goes to what lies beneath it (its row or a tap gesture), as on a phone.
        string Touch(Line toggle)
        {
            if (!(toggle.Element is VisualElement view && view.InputTransparent))
                return Toggle(toggle.Element);
            return toggle.Row != null || FindGesture(toggle.Element, null) != null ? TapElement(toggle) : "? nothing happens on touching it";
        }

        static bool IsInside(Element element, Element ancestor)
        {
            for (var e = element; e != null && ancestor != null && !(e is Page); e = e.Parent)
                if (e == ancestor)
                    return true;
            return false;
        }

        string Answer(Dialog dialog, Action answer)
        {
            dialogs.Remove(dialog);
            answer();
            return null;
        }

        static string Click(Button button)
        {
            if (!button.IsEnabled)
                return "? '" + button.Text + "' is disabled";
            var controller = (IButtonController)button;
            controller.SendPressed();
            controller.SendReleased();
            controller.SendClicked();
            return null;
        }

        static string Activate(ToolbarItem item)
        {
            if (!item.IsEnabled)
                return "? '" + item.Text + "' is disabled";
            ((IMenuItemController)item).Activate();
            return null;
        }

        // The nearest view from the element up to the page (or up to the row's view) with a tap gesture.
        static View FindGesture(Element element, View stop)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    return view;
                if (e == stop)
                    break;
            }
            return null;
        }

        /// <summary>
        /// Each tap recognizer on the view is fired once, whatever its NumberOfTapsRequired; on a
        /// phone a single touch fires only the recognizers that need one tap, so a double-tap
        /// recognizer fires here where a phone would need two touches.
        /// </summary>
        static string TapGesture(IEnumerable<IGestureRecognizer> gestures, View view)
        {
            foreach (var tap in gestures.OfType<TapGestureRecognizer>().ToList())
                tap.SendTapped(view);
            return null;
        }

        string TapElement(Line line)
        {
            var view = FindGesture(line.Element, line.Row?.View);
            return view != null ? TapGesture(view.GestureRecognizers, view) : TapRow(line.Row, line.Element);
        }

        string TapRow(Row row, Element element)
        {
            var view = FindGesture(element, row.View);
            if (view != null)
                return TapGesture(view.GestureRecognizers, view);
            switch (row.Owner)
            {
                case ListView list:
                    if (row.Cell != null && !row.Cell.IsEnabled)
                        return "? that row is disabled";
                    var controller = (IListViewController)list;
                    if (list.IsGroupingEnabled)
                        controller.NotifyRowTapped(row.Group, row.Index, row.Cell);
                    else
                        controller.NotifyRowTapped(row.Index, row.Cell);
                    return null;
                case SelectableItemsView items when items.SelectionMode == SelectionMode.Single:
                    items.SelectedItem = row.Item;
                    return null;
                case SelectableItemsView items when items.SelectionMode == SelectionMode.Multiple:
                    // The item is only added here; on a phone, tapping an item that is already
                    // selected in a multiple-selection CollectionView removes it from
                    // SelectedItems again.
                    items.SelectedItems.Add(row.Item);
                    return null;
                default:
                    return "? that row does nothing when tapped";
            }
        }

        /// <summary>
        /// IsEnabled is not checked here, so a disabled check box, switch or switch cell is flipped
        /// anyway; on a phone a disabled control does not respond to touch.
        /// </summary>
        static string Toggle(Element element)
        {
            if (element is CheckBox check)
                check.IsChecked = !check.IsChecked;
            else if (element is Switch toggle)
                toggle.IsToggled = !toggle.IsToggled;
            else if (element is SwitchCell cell)
                cell.On = !cell.On;
            return null;
        }

        static string SetValue(Element element, string value)
        {
            if (element is VisualElement field && !field.IsEnabled)
                return "? that field is disabled";
            if (element is Picker picker)
            {
                var best = Best(picker.Items.Select((text, i) => new Target { Names = new[] { text }, Act = _ => { picker.SelectedIndex = i; return null; } }), value);
                return best == null ? "? '" + value + "' is not one of: " + string.Join(", ", picker.Items) : best.Act(null);
            }
            var culture = CultureInfo.InvariantCulture;
            // The text is set exactly as given: MaxLength and IsReadOnly are not applied, whereas
            // on a phone they stop the keyboard from adding characters or editing the field at
            // all.
            if (element is InputView input)
                input.Text = value;
            else if (element is EntryCell cell)
                cell.Text = value;
            else if (element is DatePicker date)
                date.Date = DateTime.Parse(value, culture);
            else if (element is TimePicker time)
                time.Time = TimeSpan.Parse(value, culture);
            else if (element is Slider slider)
                slider.Value = double.Parse(value, culture);
            else if (element is Stepper stepper)
                stepper.Value = double.Parse(value, culture);
            return null;
        }

        // System back: the shown dialog is cancelled; else the top page may handle it; else pop the modal or page.
        string Back(Screen screen)
        {
            if (screen.Dialog != null)
                return Answer(screen.Dialog, screen.Dialog.Dismiss);
            var root = Root;
            if (root == null || root.SendBackButtonPressed())
                return null;
            var menu = shown.OfType<FlyoutPage>().LastOrDefault(f => f.IsPresented);
            if (menu != null)
            {
                menu.IsPresented = false;
                return null;
            }
            if (modals.Pages.Count > 0)
            {
                root.Navigation.PopModalAsync();
                return null;
            }
            var navigation = shown.OfType<NavigationPage>().LastOrDefault(n => n.Navigation.NavigationStack.Count > 1);
            if (navigation != null)
            {
                navigation.PopAsync();
                return null;
            }
            // The app keeps running and is not sent to sleep here; on Android, back from the last
            // page closes the activity and the app gets OnSleep.
            return "* back: nothing to go back to (the phone would leave the app)";
        }
    }
}
