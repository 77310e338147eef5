// Stand-in for the phone's screen: what the current page shows, as plain lines of text.
using System.Reflection;
using System.Runtime.CompilerServices;
using Mopups.Services;

#pragma warning disable CS0618 // ListView and its cells are obsolete, but the app's pages use them.

namespace PelraNor.Device;

public enum SpotKind { Text, Tap, Button, Input, Switch, Picker, Date, Row, Web }

/// <summary>One visible thing on the screen. Spots inside a list row have that row as Row.</summary>
public sealed class Spot
{
    public SpotKind Kind { get; init; }
    public string Text { get; init; }
    /// <summary>The element itself; for Tap, the element holding the tap gesture.</summary>
    public Element Element { get; init; }
    public Spot Row { get; init; }
    /// <summary>For rows (whose Element is the list): the item and its index.</summary>
    public object Item { get; init; }
    public int Index { get; init; }
    public string Line { get; set; }
}

/// <summary>Walks the page on show (visual-tree order, visible elements only) into spots.</summary>
static class Screen
{
    static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> RowViews = new();

    /// <summary>The top popup, else the top modal page, else the window's current page.</summary>
    public static (Page Page, string Where) Current(Window window)
    {
        if (MopupService.Instance.PopupStack.Count > 0)
            return (MopupService.Instance.PopupStack[^1], "popup ");
        var modals = window?.Navigation.ModalStack;
        if (modals?.Count > 0)
            return (Inner(modals[^1]), "modal ");
        var page = window?.Page;
        if (page is FlyoutPage { IsPresented: true } flyout)
            return (Inner(flyout.Flyout), "menu ");
        return (Inner(page), "");
    }

    static Page Inner(Page page) => page switch
    {
        FlyoutPage flyout => Inner(flyout.Detail),
        NavigationPage nav => Inner(nav.CurrentPage),
        TabbedPage tabs => Inner(tabs.CurrentPage),
        _ => page,
    };

    public static List<Spot> Scan(Page page)
    {
        var spots = new List<Spot>();
        if (page != null)
            Walk(page, null, null, spots);
        // An image beside a label under the same tap gesture is the label's icon: show the label only.
        spots.RemoveAll(s => s.Kind == SpotKind.Tap && s.Line.StartsWith("<image:")
            && spots.Any(o => o.Element == s.Element && o.Kind == SpotKind.Tap && !o.Line.StartsWith("<image:")));
        int switches = 0, dates = 0;
        foreach (var s in spots)
            s.Line = s.Kind switch
            {
                SpotKind.Switch => $"toggle {++switches} ({(((Switch)s.Element).IsToggled ? "on" : "off")})",
                SpotKind.Date => $"date {++dates} = {((DatePicker)s.Element).Date:yyyy-MM-dd}",
                _ => s.Line,
            };
        return spots;
    }

    public static string Render(Page page, string where, List<Spot> spots)
    {
        var lines = new List<string>();
        var name = page?.GetType().Name ?? "(no page)";
        lines.Add(string.IsNullOrEmpty(page?.Title) ? $"== {where}{name} ==" : $"== {where}{name}: {page.Title} ==");
        foreach (var s in spots)
        {
            if (s.Row != null)
                continue;
            if (s.Kind == SpotKind.Row)
            {
                var parts = spots.Where(p => p.Row == s).Select(p => p.Line).ToList();
                lines.Add("- " + (parts.Count > 0 ? string.Join(" | ", parts) : s.Text));
            }
            else
                lines.Add(s.Line);
        }
        return string.Join(Environment.NewLine, lines);
    }

    static bool HasTap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    static void Walk(Element e, View tapOwner, Spot row, List<Spot> spots)
    {
        // Only IsVisible hides an element here, so an element with zero opacity or zero size,
        // clipped away or scrolled out of view still gets its spots, though a phone's screen would
        // not show it.
        if (e is VisualElement { IsVisible: false })
            return;
        if (e is View view && HasTap(view))
            tapOwner = view;

        void Add(SpotKind kind, string text, Element element, string line) =>
            spots.Add(new Spot { Kind = kind, Text = text, Element = element, Row = row, Line = line });

        switch (e)
        {
            case Label label:
                var text = label.FormattedText is { } formatted
                    ? string.Concat(formatted.Spans.Select(s => s.Text))
                    : label.Text;
                if (!string.IsNullOrWhiteSpace(text))
                {
                    if (tapOwner != null)
                        Add(SpotKind.Tap, text, tapOwner, $"<{text.Trim()}>");
                    else
                        Add(SpotKind.Text, text, label, text.Trim());
                }
                // A span with its own tap (a phone number in a sentence) is tapped on its own.
                foreach (var span in label.FormattedText?.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) ?? [])
                    Add(SpotKind.Tap, span.Text, span, $"<{span.Text}>");
                return;
            case Button button:
                Add(SpotKind.Button, button.Text ?? "", button, $"<{button.Text}>" + (button.IsEnabled ? "" : " (disabled)"));
                return;
            case ImageButton imageButton:
                var source = SourceName(imageButton.Source);
                Add(SpotKind.Button, source, imageButton, $"<image: {source}>" + (imageButton.IsEnabled ? "" : " (disabled)"));
                return;
            // An image with no tap gesture above it adds no spot at all, while a phone's screen
            // still draws it.
            case Image image:
                if (tapOwner != null)
                    Add(SpotKind.Tap, SourceName(image.Source), tapOwner, $"<image: {SourceName(image.Source)}>");
                return;
            case InputView input:
                var value = input is Entry { IsPassword: true } && !string.IsNullOrEmpty(input.Text)
                    ? new string('*', input.Text.Length)
                    : input.Text;
                Add(SpotKind.Input, input.Placeholder ?? "", input, $"[{input.Placeholder}] {value}".TrimEnd());
                return;
            case Switch toggle:
                Add(SpotKind.Switch, "", toggle, null);
                return;
            case Microsoft.Maui.Controls.Picker picker:
                var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                var title = string.IsNullOrEmpty(picker.Title) ? "" : picker.Title + " ";
                Add(SpotKind.Picker, picker.Title ?? "", picker, $"pick {title}= {selected}  ({string.Join(" | ", picker.Items)})");
                return;
            case DatePicker date:
                Add(SpotKind.Date, "", date, null);
                return;
            case WebView web:
                Add(SpotKind.Web, "", web, "web: " + (web.Source as UrlWebViewSource)?.Url);
                return;
            case ListView list:
                WalkHeader(list.Header, tapOwner, row, spots);
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                // Every templated cell of the ListView becomes a row, whereas a ListView on a
                // phone shows only the rows that fit in its visible area at the current scroll
                // position.
                for (int i = 0; i < cells.Count; i++)
                {
                    var cell = cells[i];
                    var rowSpot = AddRow(list, cell.BindingContext, i, cell.ToString(), spots);
                    WalkCell(cell, rowSpot, spots);
                }
                WalkHeader(list.Footer, tapOwner, row, spots);
                return;
            case ItemsView items:
                if (items is StructuredItemsView structured)
                    WalkHeader(structured.Header, tapOwner, row, spots);
                var all = items.ItemsSource?.Cast<object>().ToList() ?? [];
                if (all.Count == 0)
                    WalkHeader(items.EmptyView, tapOwner, row, spots);
                // Every item of ItemsSource becomes a row, where a CollectionView on a phone shows
                // only the items scrolled into view and a CarouselView shows only its current item
                // and at most a peek of its neighbours.
                for (int i = 0; i < all.Count; i++)
                {
                    var rowView = RowView(items, all[i]);
                    var rowSpot = AddRow(items, all[i], i, all[i]?.ToString(), spots);
                    if (rowView != null)
                        Walk(rowView, null, rowSpot, spots);
                }
                if (items is StructuredItemsView structuredFooter)
                    WalkHeader(structuredFooter.Footer, tapOwner, row, spots);
                return;
        }

        foreach (var child in ((IVisualTreeElement)e).GetVisualChildren())
            if (child is Element element)
                Walk(element, tapOwner, row, spots);
    }

    static Spot AddRow(Element list, object item, int index, string fallback, List<Spot> spots)
    {
        var spot = new Spot { Kind = SpotKind.Row, Element = list, Item = item, Index = index, Text = fallback ?? "" };
        spots.Add(spot);
        return spot;
    }

    static void WalkHeader(object header, View tapOwner, Spot row, List<Spot> spots)
    {
        if (header is Element element)
            Walk(element, tapOwner, row, spots);
        else if (header is string text && !string.IsNullOrWhiteSpace(text))
            spots.Add(new Spot { Kind = SpotKind.Text, Text = text, Row = row, Line = text.Trim() });
    }

    static void WalkCell(Cell cell, Spot row, List<Spot> spots)
    {
        switch (cell)
        {
            case ViewCell { View: { } view }:
                Walk(view, null, row, spots);
                break;
            case TextCell text:
                foreach (var t in new[] { text.Text, text.Detail }.Where(t => !string.IsNullOrWhiteSpace(t)))
                    spots.Add(new Spot { Kind = SpotKind.Text, Text = t, Element = cell, Row = row, Line = t.Trim() });
                break;
        }
    }

    /// <summary>A CollectionView/CarouselView row: its template filled with the item, kept per item.</summary>
    static View RowView(ItemsView items, object item)
    {
        if (items.ItemTemplate == null || item == null)
            return null;
        var views = RowViews.GetValue(items, _ => new Dictionary<object, View>(ReferenceEqualityComparer.Instance));
        if (views.TryGetValue(item, out var view))
            return view;
        var template = items.ItemTemplate is DataTemplateSelector selector
            ? selector.SelectTemplate(item, items)
            : items.ItemTemplate;
        view = template.CreateContent() as View;
        if (view != null)
        {
            view.BindingContext = item;
            view.Parent = items;
            views[item] = view;
        }
        return view;
    }

    static string SourceName(ImageSource source) => source switch
    {
        FileImageSource file => Path.GetFileName(file.File),
        UriImageSource uri => uri.Uri?.ToString(),
        StreamImageSource stream => ResourceName(stream.Stream?.Target, 3) ?? "image",
        _ => "image",
    };

    /// <summary>ImageSource.FromResource keeps the resource name only in its delegates' closures.</summary>
    static string ResourceName(object closure, int depth)
    {
        if (closure == null || depth == 0)
            return null;
        foreach (var field in closure.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            var value = field.GetValue(closure);
            if (value is string name && name.Contains('.'))
                return string.Join('.', name.Split('.')[^2..]);
            if (value is Delegate inner && ResourceName(inner.Target, depth - 1) is { } found)
                return found;
        }
        return null;
    }

    /// <summary>A row's own text, without the texts of the tappable things inside it.</summary>
    public static string RowText(Spot row, List<Spot> spots)
    {
        var texts = spots.Where(s => s.Row == row && s.Kind == SpotKind.Text).Select(s => s.Text.Trim()).ToList();
        return texts.Count > 0 ? string.Join(" | ", texts) : row.Text;
    }
}
