/*
 * Phone stand-in (a device stand-in): the screen as text. Walks what is shown (top modal, else the main page
 * down through navigation, menu and tabs) and lists each visible element as a line; the commands look up
 * their targets in the same lines, so only what the screen shows can be touched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    // A list row: the list (ListView, CollectionView or bindable layout), its item and the realised cell or view.
    public class Row
    {
        public Element Owner;
        public object Item;
        public Cell Cell;
        public View View;
        public int Group, Index;
    }

    public class Line
    {
        public string Text;
        public Element Element;
        public Row Row;
    }

    // An open dialog (alert, action sheet or prompt) and how each of its buttons answers it.
    public class Dialog
    {
        public string Title, Message, Placeholder, Input;
        public bool IsPrompt;
        public List<(string Text, Action Answer)> Buttons = new List<(string, Action)>();
        public Action Dismiss;
    }

    public class Screen
    {
        /// <summary>
        /// CollectionView item views are kept per items view and keyed by item, so a row keeps its
        /// view and state from one screen to the next; a real CollectionView recycles views as rows
        /// scroll.
        /// </summary>
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        public List<Page> Chain { get; } = new List<Page>();
        public Page Top => Chain.LastOrDefault();
        public TabbedPage Tabs => Chain.OfType<TabbedPage>().LastOrDefault();
        public FlyoutPage Menu => Chain.OfType<FlyoutPage>().LastOrDefault();
        public List<ToolbarItem> Toolbar { get; } = new List<ToolbarItem>();
        public List<Line> Lines { get; } = new List<Line>();
        public List<Line> Elements { get; } = new List<Line>();
        public Dialog Dialog { get; }

        public Screen(Page root, Dialog dialog)
        {
            Dialog = dialog;
            CollectPages(root, Chain, true);
            foreach (var page in Chain)
                Toolbar.AddRange(page.ToolbarItems.Where(t => !string.IsNullOrEmpty(t.Text)));
            if (Top != null)
                Walk(Top, null);
        }

        // The shown pages, outermost first. On screen an open menu covers the detail; for Appearing both are shown.
        public static void CollectPages(Page page, List<Page> pages, bool screen)
        {
            if (page == null)
                return;
            pages.Add(page);
            if (page is FlyoutPage flyout)
            {
                if (flyout.IsPresented)
                    CollectPages(flyout.Flyout, pages, screen);
                if (!screen || !flyout.IsPresented)
                    CollectPages(flyout.Detail, pages, screen);
            }
            else if (page is IPageContainer<Page> container)
                CollectPages(container.CurrentPage, pages, screen);
        }

        public static void MarkRendered(Element element)
        {
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
                visual.IsPlatformEnabled = true;
            foreach (var child in element.LogicalChildren.ToList())
                MarkRendered(child);
        }

        void Add(string text, Element element, Row row)
        {
            if (!string.IsNullOrWhiteSpace(text))
                Lines.Add(new Line { Text = text.Trim(), Element = element, Row = row });
        }

        static string Name(Element e) => e.StyleId ?? e.AutomationId;

        void Walk(Element element, Row row)
        {
            // What the time picker's renderer supplies: showing the picker, which `pick` then answers.
            if (element is Xamarin.Forms.Clinical6.UI.Controls.BorderLessTimePicker time && time.ShowPicker == null)
                time.ShowPicker = () => time.Focus();
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible)
                    return;
                // The flag is set when the element is walked, whereas a real platform sets it when
                // it creates a renderer for the element.
                if (!visual.IsPlatformEnabled)
                    visual.IsPlatformEnabled = true;
            }
            Elements.Add(new Line { Element = element, Row = row });
            if (element is ListView list)
                WalkList(list);
            else if (element is ItemsView items)
                WalkItems(items);
            else if (Describe(element) is string text)
                Add(text + (element is VisualElement field && !(element is Button || element is Label) && !field.IsEnabled ? " disabled" : ""), element, row);
            else if (!(element is ToolbarItem))
                WalkChildren(element, row);
        }

        // The text of a control as the screen shows it; null for containers, whose children are shown instead.
        static string Describe(Element e) => e switch
        {
            Label label => label.FormattedText?.ToString() ?? label.Text ?? "",
            Button button => "(" + (button.Text ?? Name(button)) + ")" + (button.IsEnabled ? "" : " disabled"),
            Entry entry => Field(entry.Placeholder ?? Name(entry), entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text),
            Editor editor => Field(editor.Placeholder ?? Name(editor), editor.Text),
            SearchBar search => Field(search.Placeholder ?? Name(search), search.Text),
            CheckBox check => (check.IsChecked ? "[x] " : "[ ] ") + Name(check),
            Switch toggle => (toggle.IsToggled ? "<on> " : "<off> ") + Name(toggle),
            Picker picker => "{" + (picker.Title ?? Name(picker)) + ": " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "") + "}",
            DatePicker date => "{" + Name(date) + ": " + date.Date.ToString(date.Format ?? "d") + "}",
            TimePicker time => "{" + Name(time) + ": " + time.Time.ToString(@"hh\:mm") + "}",
            Slider slider => "<" + Name(slider) + ": " + slider.Value + ">",
            Stepper stepper => "<" + Name(stepper) + ": " + stepper.Value + ">",
            ActivityIndicator spinner => spinner.IsRunning ? "(loading...)" : "",
            // What the platform draws for a video player and a web view: what they were given.
            Xamarin.Forms.Clinical6.UI.Controls.VideoCallView call => "[video call: session " + call.Session + "]",
            Xamarin.Forms.Clinical6.UI.Controls.VideoPlayer video => "[video: " + (video.Source as Xamarin.Forms.Clinical6.UI.Controls.UriVideoSource)?.Uri + "]",
            WebView web => "[web: " + (web.Source is UrlWebViewSource url ? Load(web, url.Url) : PageText((web.Source as HtmlWebViewSource)?.Html)) + "]",
            _ => null,
        };

        static readonly ConditionalWeakTable<WebView, string> loaded = new ConditionalWeakTable<WebView, string>();

        // A web view loads the page at its address once, when it is first shown with it.
        static string Load(WebView web, string url)
        {
            // Unlike a real web view, the response is fetched and discarded and any failure is
            // ignored. The walk waits until the request finishes, and a later walk with the same
            // address fetches nothing.
            if (!loaded.TryGetValue(web, out var last) || last != url)
            {
                loaded.AddOrUpdate(web, url);
                try
                {
                    using (var client = new System.Net.Http.HttpClient())
                        client.GetAsync(url).Wait();
                }
                catch (Exception)
                {
                }
            }
            return url;
        }

        // The text an HTML page shows: without its head, styles and tags.
        static string PageText(string html) => html == null ? "" : System.Text.RegularExpressions.Regex.Replace(
            System.Text.RegularExpressions.Regex.Replace(html, "(?s)<(head|style)[^>]*>.*?</\\1>|<[^>]*>", " "), "\\s+", " ").Trim();

        // Children in order; the children of a bindable layout are its list rows.
        void WalkChildren(Element element, Row row)
        {
            var source = element is Layout<View> layout ? BindableLayout.GetItemsSource(layout) : null;
            int index = 0;
            foreach (var child in element.LogicalChildren.ToList())
            {
                var childRow = source != null && row == null && child is View view
                    ? new Row { Owner = element, Item = view.BindingContext, View = view, Index = index++ }
                    : row;
                Walk(child, childRow);
            }
        }

        static string Field(string name, string text) => "[" + name + ": " + text + "]";

        void WalkHeader(object header, Element owner)
        {
            if (header is View view)
                Walk(view, null);
            else if (header != null)
                Add(header.ToString(), owner, null);
        }

        void WalkList(ListView list)
        {
            WalkHeader(list.Header, list);
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            // Every cell is walked, not only those a real ListView would have on screen. With
            // grouping, each group's header cell comes first and belongs to no row.
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    WalkCell(group.HeaderContent, null);
                    for (int i = 0; i < group.Count; i++)
                        WalkCell(group[i], new Row { Owner = list, Item = group[i].BindingContext, Cell = group[i], Group = g, Index = i });
                }
            }
            else
            {
                for (int i = 0; i < templated.Count; i++)
                    WalkCell(templated[i], new Row { Owner = list, Item = templated[i].BindingContext, Cell = templated[i], Index = i });
            }
            WalkHeader(list.Footer, list);
        }

        void WalkCell(Cell cell, Row row)
        {
            Elements.Add(new Line { Element = cell, Row = row });
            switch (cell)
            {
                case TextCell text:
                    Add(text.Text, cell, row);
                    Add(text.Detail, cell, row);
                    break;
                case SwitchCell toggle:
                    Add((toggle.On ? "<on> " : "<off> ") + toggle.Text, cell, row);
                    break;
                case EntryCell entry:
                    Add(Field(entry.Label ?? entry.Placeholder, entry.Text), cell, row);
                    break;
                case ViewCell view when view.View != null:
                    if (row != null)
                        row.View = view.View;
                    Walk(view.View, row);
                    break;
            }
        }

        void WalkItems(ItemsView items)
        {
            if (items is StructuredItemsView structured)
                WalkHeader(structured.Header, items);
            var list = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (list.Count == 0)
                WalkHeader(items.EmptyView, items);
            var views = itemViews.GetOrCreateValue(items);
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                var row = new Row { Owner = items, Item = item, Index = i };
                if (items.ItemTemplate == null)
                {
                    Add(item?.ToString(), items, row);
                    continue;
                }
                // Every item gets a view, not just the visible ones as on a real CollectionView. A
                // null item cannot be a key, so it gets a new view on each walk.
                if (item == null || !views.TryGetValue(item, out var view))
                {
                    view = (View)items.ItemTemplate.SelectDataTemplate(item, items).CreateContent();
                    view.BindingContext = item;
                    items.AddLogicalChild(view);
                    if (item != null)
                        views[item] = view;
                }
                row.View = view;
                Walk(view, row);
            }
            if (items is StructuredItemsView footer)
                WalkHeader(footer.Footer, items);
        }

        public override string ToString()
        {
            var text = new List<string>();
            var top = Top;
            // The tab renderer shows a page's badge next to its title.
            string Badge(Page page) => string.IsNullOrEmpty(Xamarin.Forms.Clinical6.Views.DashboardTabPage.GetBadgeText(page)) ? "" : " (" + Xamarin.Forms.Clinical6.Views.DashboardTabPage.GetBadgeText(page) + ")";
            text.Add("=== " + (top?.Title ?? "") + " ===" + (top != null && top.IsBusy ? " (busy)" : "") + (Menu?.IsPresented == true ? " (menu open)" : ""));
            if (Tabs != null)
                text.Add("tabs: " + string.Join(" ", Tabs.Children.Select(p => "[" + p.Title + Badge(p) + "]" + (p == Tabs.CurrentPage ? "*" : ""))));
            if (Toolbar.Count > 0)
                text.Add("toolbar: " + string.Join(" ", Toolbar.Select(t => "[" + t.Text + "]" + (t.IsEnabled ? "" : " disabled"))));
            Row current = null;
            foreach (var line in Lines)
            {
                if (line.Row != null && line.Row == current)
                    text[text.Count - 1] += " | " + line.Text;
                else
                    text.Add((line.Row != null ? "- " : "") + line.Text);
                current = line.Row;
            }
            if (Dialog != null)
            {
                text.Add("+-- dialog: " + Dialog.Title);
                if (!string.IsNullOrEmpty(Dialog.Message))
                    text.Add("| " + Dialog.Message);
                if (Dialog.IsPrompt)
                    text.Add("| " + Field(Dialog.Placeholder ?? "input", Dialog.Input));
                text.Add("+-- " + string.Join(" ", Dialog.Buttons.Select(b => "[" + b.Text + "]")));
            }
            return string.Join(Environment.NewLine, text);
        }
    }
}
