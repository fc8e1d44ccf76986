// The text phone's screen: which pages are showing (Appearing/Disappearing as that changes), what
// is on them in tree order, and finding what a command names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Refractored.XamForms.PullToRefresh;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using Xamarin.Forms;

namespace Phone
{
    internal static class Screen
    {
        private static List<Page> _shown = new List<Page>();
        private static readonly Dictionary<ImageSource, string> SavedImages = new Dictionary<ImageSource, string>();
        private static readonly HashSet<Entry> WatchedEntries = new HashSet<Entry>();

        internal static Entry Focused { get; set; }

        /// <summary>
        /// The pages showing now, outermost first: the main page, then each container's current page.
        /// </summary>
        private static List<Page> Chain()
        {
            var chain = new List<Page>();
            for (var page = Application.Current?.MainPage; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
            {
                chain.Add(page);
            }
            return chain;
        }

        /// <summary>
        /// Runs after each piece of main-thread work, as the platform's renderers would: every page
        /// in the app can show alerts, a page that went out of sight gets Disappearing and one that
        /// came into sight gets Appearing.
        /// </summary>
        internal static void SyncPages()
        {
            var chain = Chain();
            foreach (var page in chain)
            {
                Enable(page);
            }
            foreach (var page in _shown.Except(chain).Reverse().ToList())
            {
                page.SendDisappearing();
            }
            var appearing = chain.Except(_shown).ToList();
            _shown = chain;
            foreach (var page in appearing)
            {
                page.SendAppearing();
            }
        }

        private static void Enable(Page page)
        {
            page.IsPlatformEnabled = true;
            var children = page is NavigationPage navigation ? navigation.Navigation.NavigationStack
                : page is IPageContainer<Page> ? ((IElementController)page).LogicalChildren.OfType<Page>()
                : Enumerable.Empty<Page>();
            foreach (var child in children.Where(c => !c.IsPlatformEnabled))
            {
                Enable(child);
            }
        }

        /// <summary>
        /// The page taking touches: the top popup, else the innermost page showing.
        /// </summary>
        internal static Page Top
        {
            get
            {
                var popups = PopupNavigation.Instance.PopupStack;
                return popups.Count > 0 ? popups[popups.Count - 1] : Chain().LastOrDefault();
            }
        }

        internal static CarouselPage Carousel
        {
            get { return Chain().OfType<CarouselPage>().LastOrDefault(); }
        }

        /// <summary>
        /// Counts an element as showing whenever its IsVisible and its ancestors' are set. So views
        /// scrolled out of a ScrollView, with Opacity 0, of zero size or covered by other views are
        /// still listed and can be tapped, which a real screen would not allow.
        /// </summary>
        internal static IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                foreach (var descendant in Visible(child))
                {
                    yield return descendant;
                }
            }
        }

        internal static Element Find(string target, int n, Func<Element, bool> kind = null)
        {
            var page = Top ?? throw new PhoneException("nothing is showing");
            var matches = Visible(page).Where(e => (kind == null || kind(e)) && Matches(e, target)).ToList();
            if (matches.Count < n)
            {
                throw new PhoneException("nothing called '" + target + "'" + (n > 1 ? " #" + n : "") + " on the screen");
            }
            return matches[n - 1];
        }

        internal static bool Has(string target)
        {
            return Top != null && Visible(Top).Any(e => Matches(e, target));
        }

        private static bool Matches(Element element, string target)
        {
            return element.StyleId == target
                || (element is Label label && label.Text == target)
                || (element is Button button && button.Text == target)
                || (element is Entry entry && entry.Placeholder == target)
                || SourceName(element) == target;
        }

        private static string SourceName(Element element)
        {
            var source = (element as Image)?.Source ?? (element as ImageButton)?.Source;
            return (source as FileImageSource)?.File ?? (source as UriImageSource)?.Uri.ToString();
        }

        private static bool Tappable(Element element)
        {
            return element is IButtonController || TapTarget(element) != null;
        }

        internal static View TapTarget(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    return view;
                }
            }
            return null;
        }

        internal static PullToRefreshLayout PullLayout
        {
            get { return Visible(Top).OfType<PullToRefreshLayout>().FirstOrDefault() ?? throw new PhoneException("nothing to pull here"); }
        }

        internal static string Render()
        {
            var text = new StringBuilder();
            var chain = Chain();
            text.AppendLine("== " + string.Join(" > ", chain.Where(p => !(p is NavigationPage)).Select(p => string.IsNullOrEmpty(p.StyleId) ? p.GetType().Name : p.StyleId)) + " ==");
            if (chain.Count > 0)
            {
                RenderPage(chain[chain.Count - 1], text);
            }
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                text.AppendLine("== popup " + popups[popups.Count - 1].GetType().Name + " ==");
                RenderPage(popups[popups.Count - 1], text);
            }
            foreach (var alert in Handset.Current.Alerts)
            {
                text.AppendLine("== alert " + alert.Title + ": " + alert.Message + " [" + (alert.Accept != null ? "yes: " + alert.Accept + ", no: " : "yes/no: ") + alert.Cancel + "] ==");
            }
            if (Handset.Current.PickerName != null)
            {
                text.AppendLine("== " + Handset.Current.PickerName + " open (photo FILE or cancel) ==");
            }
            return text.ToString().TrimEnd();
        }

        private static void RenderPage(Page page, StringBuilder text)
        {
            foreach (var element in Visible(page))
            {
                var line = Describe(element);
                if (line != null)
                {
                    text.AppendLine((Tappable(element) ? "* " : "  ") + line);
                }
            }
        }

        private static string Describe(Element element)
        {
            var name = string.IsNullOrEmpty(element.StyleId) ? "" : " " + element.StyleId;
            switch (element)
            {
                case Label label:
                    return string.IsNullOrEmpty(label.Text) ? null : "label" + name + ": " + label.Text;
                case Entry entry:
                    // Focus is followed only through FocusChangeRequested, and only for entries
                    // rendered here at least once; before that, Entry.Focus() finds no handler and
                    // returns false, where a real renderer would focus the field. The handler
                    // never sets IsFocused, so the entry's Focused and Unfocused events are not
                    // raised as they are on a phone.
                    if (WatchedEntries.Add(entry))
                    {
                        entry.FocusChangeRequested += (sender, args) =>
                        {
                            Focused = args.Focus ? entry : null;
                            args.Result = true;
                        };
                    }
                    var value = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                    return "entry" + name + ": \"" + value + "\" (" + entry.Placeholder + ")" + (Focused == entry ? " <focus>" : "");
                case Button button:
                    return "button" + name + ": " + button.Text;
                case ImageButton imageButton:
                    return "imagebutton" + name + ": " + (imageButton.Source is StreamImageSource ? Save(imageButton.Source) : SourceName(imageButton));
                case Image image:
                    var source = image.Source is StreamImageSource ? Save(image.Source) : SourceName(image);
                    return source == null && name == "" ? null : "image" + name + ": " + source;
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "loading..." : null;
                case PullToRefreshLayout layout:
                    return layout.IsRefreshing ? "refreshing..." : null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// An image shown from a stream is written once as PNG into the data folder.
        /// </summary>
        private static string Save(ImageSource source)
        {
            if (!SavedImages.TryGetValue(source, out var path))
            {
                path = Path.Combine(Handset.Current.DataFolder, "image-" + (SavedImages.Count + 1) + ".png");
                using (var stream = Task.Run(() => ((IStreamImageSource)source).GetStreamAsync(CancellationToken.None)).Result)
                using (var bitmap = SKBitmap.Decode(stream))
                using (var file = File.Create(path))
                {
                    bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
                }
                SavedImages[source] = path;
            }
            return path;
        }
    }
}
