// Stand-in for the phone itself: one main thread, the screen (printed as text) and the user's
// touches, one typed command a line. The launcher and the tests drive it through Do.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace Android
{
    public class Phone
    {
        public static Phone Current { get; private set; }

        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Action<string> output;
        readonly Thread mainThread;
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly ConditionalWeakTable<WebView, WebViewRenderer> renderers = new ConditionalWeakTable<WebView, WebViewRenderer>();
        List<Page> shown = new List<Page>();
        string shownKey = "";
        bool sensor = true;
        Xamarin.Forms.Application app;

        class Dialog
        {
            public string Title, Message;
            public string[] Buttons;
            public bool FreeText;
            public TaskCompletionSource<string> Answer = new TaskCompletionSource<string>();
        }

        class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Phone.Current.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Phone.Current.Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        Phone(Action<string> output)
        {
            this.output = output;
            mainThread = new Thread(Loop) { IsBackground = true, Name = "main" };
        }

        public bool Closed => queue.IsAddingCompleted;
        internal bool IsInvokeRequired => Thread.CurrentThread != mainThread;

        /// <summary>
        /// Installs the app whose launcher activity is given, and starts it as the phone's OS would.
        /// </summary>
        public static Phone Start(Type launcherActivity, Action<string> output)
        {
            var phone = Current = new Phone(output);
            global::Android.App.Application.Context = new global::Android.App.Application(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(launcherActivity.Assembly.Location), "AndroidManifest.xml"));
            Xamarin.Essentials.Platform.Show = output;
            Xamarin.Essentials.Platform.Ask = phone.Ask;
            CrossFingerprint.SensorSetUp = () => phone.sensor;
            CrossFingerprint.Prompt = phone.Ask;
            phone.mainThread.Start();
            phone.Invoke(() =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(phone, "Xamarin.SendAlert", async (page, args) =>
                {
                    var answer = await phone.Ask(args.Title, args.Message, new[] { args.Accept, args.Cancel }.Where(b => b != null).ToArray());
                    args.SetResult(answer == args.Accept);
                });
                var activity = (global::Android.App.Activity)Activator.CreateInstance(launcherActivity);
                activity.Create(null);
                phone.app.SendStart();
            });
            return phone;
        }

        internal void Load(Xamarin.Forms.Application application) => app = application;

        internal void Post(Action action)
        {
            if (!queue.IsAddingCompleted)
                try { queue.Add(action); } catch (InvalidOperationException) { }
        }

        /// <summary>
        /// Runs the action on the main thread and waits for it.
        /// </summary>
        public void Invoke(Action action)
        {
            if (!IsInvokeRequired)
            {
                action();
                return;
            }
            var done = new TaskCompletionSource<Exception>();
            Post(() =>
            {
                try { action(); done.SetResult(null); }
                catch (Exception e) { done.SetResult(e); }
            });
            if (done.Task.Wait(TimeSpan.FromSeconds(30)) && done.Task.Result != null)
                throw done.Task.Result;
        }

        public void Quit() => queue.CompleteAdding();

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            // Any exception from an action is printed and the loop takes the next action; on
            // Android, an unhandled exception on the main thread ends the app.
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                    Refresh();
                }
                catch (Exception e)
                {
                    output("[app error] " + e);
                }
            }
        }

        Task<string> Ask(string title, string message, string[] buttons)
        {
            var dialog = new Dialog { Title = title, Message = message, Buttons = buttons };
            Invoke(() => dialogs.Add(dialog));
            return dialog.Answer.Task;
        }

        // Pages appear and disappear as on a device: the top page (the top modal, else the main
        // page's current page) and every popup over it.
        void Refresh()
        {
            if (app?.MainPage == null)
                return;
            // Five passes at most. A page brought up by Appearing handlers during the fifth pass
            // gets no Appearing until a later queued action refreshes again, whereas on a device
            // each page that shows gets it.
            for (var i = 0; i < 5; i++)
            {
                var modals = app.NavigationProxy.ModalStack;
                var now = new List<Page> { Leaf(modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage) };
                now.AddRange(PopupNavigation.Instance.PopupStack);
                var gone = shown.Except(now).ToList();
                var come = now.Except(shown).ToList();
                shown = now;
                if (gone.Count == 0 && come.Count == 0)
                    break;
                foreach (var page in gone)
                    page.SendDisappearing();
                foreach (var page in come)
                {
                    Attach(page);
                    page.SendAppearing();
                }
            }
            var key = string.Join(",", shown.Select(RuntimeHelpers.GetHashCode)) + "|" + string.Join(",", dialogs.Select(d => d.Message)) + "|" + string.Join(",", WebViews(shown[0]).Select(w => Renderer(w).Control.Url + Renderer(w).Control.Title));
            if (key != shownKey)
            {
                shownKey = key;
                output(Render());
            }
        }

        static Page Leaf(Page page) => page is IPageContainer<Page> container && container.CurrentPage != null ? Leaf(container.CurrentPage) : page;

        // What the platform's renderers do for the app: elements are platform-enabled, web views
        // load, date pickers open on focus.
        void Attach(Page page)
        {
            // Elements are only marked platform-enabled. Unlike Xamarin.Forms on Android, no
            // native view is made for them, and only web views get a renderer.
            foreach (var element in Descendants(page).OfType<VisualElement>())
                element.IsPlatformEnabled = true;
            foreach (var webView in WebViews(page))
                Renderer(webView);
            foreach (var picker in Descendants(page).OfType<DatePicker>())
                picker.FocusChangeRequested += async (sender, e) =>
                {
                    if (!e.Focus)
                        return;
                    // Android opens a calendar dialog; this stub asks for the date as typed text.
                    // Answering Cancel, going back, or typing text not in MM-dd-yyyy form leaves
                    // the date as it was.
                    var dialog = new Dialog { Title = "Pick a date", Message = "answer with a date, MM-dd-yyyy", Buttons = new[] { "Cancel" }, FreeText = true };
                    dialogs.Add(dialog);
                    if (DateTime.TryParseExact(await dialog.Answer.Task, "MM-dd-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        picker.Date = date;
                };
        }

        WebViewRenderer Renderer(WebView webView)
        {
            if (!renderers.TryGetValue(webView, out var renderer))
            {
                var context = global::Android.App.Application.Context;
                renderer = Registrar.Registered.GetHandlerForObject<WebViewRenderer>(webView, context) ?? new WebViewRenderer(context);
                renderers.Add(webView, renderer);
                renderer.SetElement(webView);
            }
            return renderer;
        }

        static IEnumerable<Element> Descendants(Element element)
        {
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var descendant in Descendants(child))
                    yield return descendant;
        }

        static IEnumerable<WebView> WebViews(Page page) => Descendants(page).OfType<WebView>();

        // ---- The screen ----

        class Target
        {
            public string Kind, Name, Text;
            public Element Element;
            public Action Act;
        }

        static Dictionary<object, string> Names(Page page)
        {
            var names = new Dictionary<object, string>();
            foreach (var field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (field.GetValue(page) is BindableObject value && !names.ContainsKey(value))
                    names[value] = field.Name;
            return names;
        }

        static string ImageFile(ImageSource source) => (source as FileImageSource)?.File;

        static string TextOf(Element element)
        {
            switch (element)
            {
                case Label label: return label.FormattedText?.ToString() ?? label.Text;
                case Button button: return button.Text;
                case RadioButton radio: return radio.Content?.ToString();
                default: return null;
            }
        }

        static bool Enabled(Element element)
        {
            for (; element != null; element = element.Parent)
                if (element is VisualElement visual && !visual.IsEnabled)
                    return false;
            return true;
        }

        List<Target> Targets(Page page)
        {
            var names = Names(page);
            var targets = new List<Target>();
            foreach (var item in page.ToolbarItems)
                targets.Add(new Target { Kind = "toolbar", Name = names.TryGetValue(item, out var n) ? n : ImageFile(item.IconImageSource) ?? item.Text, Act = () => ((IMenuItemController)item).Activate() });
            Walk(page, names, targets);
            return targets;
        }

        void Walk(Element element, Dictionary<object, string> names, List<Target> targets)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            names.TryGetValue(element, out var name);
            var text = TextOf(element);
            if (element is View view)
            {
                var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    var shows = Descendants(view).Select(TextOf).FirstOrDefault(t => !string.IsNullOrEmpty(t));
                    var label = name ?? (names.TryGetValue(tap, out var tapName) ? tapName : null) ?? shows ?? Descendants(view).OfType<Image>().Select(i => ImageFile(i.Source)).FirstOrDefault(f => f != null);
                    targets.Add(new Target { Kind = "tap", Name = label, Text = shows != label ? shows : null, Element = view, Act = () => tap.SendTapped(view) });
                }
            }
            switch (element)
            {
                case Image image when ImageFile(image.Source) != null:
                    targets.Add(new Target { Kind = "image", Text = ImageFile(image.Source), Element = image });
                    break;
                case Label label when !string.IsNullOrEmpty(text):
                    targets.Add(new Target { Kind = "text", Text = text, Element = label });
                    break;
                case Button button:
                    targets.Add(new Target { Kind = "button", Name = name ?? text, Text = text, Element = button, Act = button.SendClicked });
                    break;
                case ImageButton imageButton:
                    targets.Add(new Target { Kind = "imagebutton", Name = name ?? ImageFile(imageButton.Source), Element = imageButton, Act = imageButton.SendClicked });
                    break;
                case RadioButton radio:
                    targets.Add(new Target { Kind = "radio", Name = name ?? text, Text = text + (radio.IsChecked ? " (chosen)" : ""), Element = radio, Act = () => radio.IsChecked = true });
                    break;
                case Entry entry:
                    var inputName = name ?? Ancestors(entry).Select(a => names.TryGetValue(a, out var n) ? n : null).FirstOrDefault(n => n != null) ?? entry.Placeholder;
                    targets.Add(new Target { Kind = "input", Name = inputName, Text = (entry.Placeholder != null ? "(" + entry.Placeholder + ") " : "") + "\"" + entry.Text + "\"", Element = entry });
                    break;
                case DatePicker picker:
                    targets.Add(new Target { Kind = "date", Name = name, Text = picker.Date.ToString("MM-dd-yyyy"), Element = picker });
                    break;
                case WebView webView:
                    var control = Renderer(webView).Control;
                    targets.Add(new Target { Kind = "web", Name = name, Text = control.Url + "  \"" + control.Title + "\"", Element = webView });
                    break;
                case ZXingScannerView scanner:
                    targets.Add(new Target { Kind = "camera", Name = name, Text = (scanner.IsScanning ? "scanning" : "not scanning") + (scanner.IsTorchOn ? ", torch on" : ""), Element = scanner });
                    break;
                case CollectionView collection:
                    foreach (var item in collection.ItemsSource ?? new object[0])
                    {
                        var content = (View)collection.ItemTemplate.CreateContent();
                        content.BindingContext = item;
                        Walk(content, names, targets);
                    }
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, names, targets);
        }

        static IEnumerable<Element> Ancestors(Element element)
        {
            for (var parent = element.Parent; parent != null; parent = parent.Parent)
                yield return parent;
        }

        string Render()
        {
            var screen = new StringBuilder();
            for (var i = 0; i < shown.Count; i++)
            {
                screen.AppendLine(i == 0 ? "=== " + shown[i].GetType().Name + " ===" : "--- popup " + shown[i].GetType().Name + " ---");
                foreach (var target in Targets(shown[i]))
                    screen.AppendLine("  " + target.Kind + (target.Name != null ? " [" + target.Name + "]" : "") + (target.Text != null ? " " + target.Text : "") + (target.Element != null && !Enabled(target.Element) ? " (disabled)" : ""));
            }
            foreach (var dialog in dialogs)
                screen.AppendLine("--- " + (dialog.FreeText ? "prompt" : "alert") + " \"" + dialog.Title + "\" " + dialog.Message + " --- answer: " + string.Join(" | ", dialog.Buttons));
            return screen.ToString().TrimEnd();
        }

        /// <summary>
        /// The screen as it stands now.
        /// </summary>
        public string Look()
        {
            var screen = "";
            Invoke(() => screen = Render());
            return screen;
        }

        // ---- Touches ----

        /// <summary>
        /// One typed command: tap, type, back, open, scan, answer, net, sensor, wait, look, quit.
        /// </summary>
        public void Do(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            var verb = parts[0].ToLowerInvariant();
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            switch (verb)
            {
                case "": return;
                case "look": output(Look()); return;
                case "quit": Quit(); return;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture))); return;
                case "sensor": sensor = rest == "on"; output("[fingerprint sensor " + (sensor ? "set up" : "not set up") + "]"); return;
            }
            Invoke(() =>
            {
                if (!Touch(verb, rest))
                    output("[nothing on the screen answers \"" + line.Trim() + "\"]");
            });
        }

        bool Touch(string verb, string rest)
        {
            if (verb == "net")
            {
                Xamarin.Essentials.Platform.SetNetwork(rest == "on");
                output("[network " + rest + "]");
                return true;
            }
            if (shown.Count == 0)
                return false;
            var top = shown[shown.Count - 1];
            var dialog = dialogs.LastOrDefault();
            switch (verb)
            {
                case "answer":
                    if (dialog == null || !(dialog.FreeText || dialog.Buttons.Contains(rest, StringComparer.OrdinalIgnoreCase)))
                        return false;
                    dialogs.Remove(dialog);
                    dialog.Answer.SetResult(dialog.FreeText ? rest : dialog.Buttons.First(b => string.Equals(b, rest, StringComparison.OrdinalIgnoreCase)));
                    return true;
                case "back":
                    if (dialog != null)
                    {
                        dialogs.Remove(dialog);
                        dialog.Answer.SetResult(dialog.Buttons.Last());
                    }
                    else if (top is PopupPage)
                        PopupNavigation.Instance.PopAsync();
                    else if (app.NavigationProxy.ModalStack.Count > 0)
                    {
                        if (!top.SendBackButtonPressed())
                            app.NavigationProxy.PopModalAsync();
                    }
                    else if (!app.MainPage.SendBackButtonPressed())
                    {
                        // Where Android would finish the activity, this stub closes the phone's
                        // queue, so no more actions run and the launcher's loop ends.
                        output("[the app closes]");
                        Quit();
                    }
                    return true;
                case "tap" when rest.Equals("outside", StringComparison.OrdinalIgnoreCase):
                    if (!(top is PopupPage popup))
                        return false;
                    popup.SendBackgroundClick();
                    return true;
                case "tap":
                case "type":
                    if (dialog != null)
                        return false;
                    var name = verb == "tap" ? rest : rest.Split(' ')[0];
                    var target = Find(top, name, verb == "tap" ? "" : "input,date");
                    if (target == null)
                        return false;
                    if (!Enabled(target.Element ?? top))
                    {
                        output("[" + name + " is not enabled]");
                        return true;
                    }
                    if (verb == "tap")
                        target.Act();
                    else if (target.Element is Entry entry)
                        entry.Text = rest.Length > name.Length ? rest.Substring(name.Length + 1) : "";
                    else
                        ((DatePicker)target.Element).Date = DateTime.ParseExact(rest.Substring(name.Length + 1), "MM-dd-yyyy", CultureInfo.InvariantCulture);
                    return true;
                case "open":
                    var webView = WebViews(shown[0]).FirstOrDefault(w => w.IsVisible && Renderer(w).Control.Url != null);
                    if (webView == null)
                        return false;
                    Renderer(webView).Control.LoadUrl(rest);
                    return true;
                case "scan":
                    var scanner = Descendants(shown[0]).OfType<ZXingScannerView>().FirstOrDefault();
                    if (scanner == null || top != shown[0])
                        return false;
                    scanner.ShowFrame(Barcode(rest));
                    return true;
            }
            return false;
        }

        Target Find(Page page, string name, string kinds)
        {
            var targets = Targets(page).Where(t => kinds == "" ? t.Act != null : kinds.Split(',').Contains(t.Kind)).ToList();
            bool Is(Target t, Func<string, bool> test) => new[] { t.Name, t.Text, System.IO.Path.GetFileNameWithoutExtension(t.Name ?? "") }.Any(k => !string.IsNullOrEmpty(k) && test(k));
            return targets.FirstOrDefault(t => Is(t, k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase)))
                ?? targets.FirstOrDefault(t => Is(t, k => k.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        /// <summary>
        /// A barcode of these digits held in front of the camera: a UPC-A or EAN-13 where the
        /// check digit fits, else Code 128.
        /// </summary>
        static LuminanceSource Barcode(string code)
        {
            foreach (var format in new[] { BarcodeFormat.UPC_A, BarcodeFormat.EAN_13, BarcodeFormat.CODE_128 })
            {
                try
                {
                    var pixels = new BarcodeWriterPixelData { Format = format, Options = { Width = 400, Height = 120, Margin = 10 } }.Write(code);
                    return new RGBLuminanceSource(pixels.Pixels, pixels.Width, pixels.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
                }
                catch (ArgumentException)
                {
                }
            }
            throw new ArgumentException("no barcode holds " + code);
        }
    }
}
