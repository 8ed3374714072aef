/*
 * Builds and runs a 4Hire app inside the game's phone: it clones a home-screen icon, adds a
 * full-screen panel under the apps canvas, and swaps the phone between its home screen and that
 * panel. Tick handles the shortcut and Escape keys, calls Poll at most once a second to reload
 * sites from GameService, calls Fit when the panel size changes, and calls Render when the dirty
 * flag is set. Render throws away the previous window and rebuilds the current page from the
 * cached sites and view fields. Button callbacks only change those fields and set dirty, so each
 * change is drawn on the next Tick. TryCreate makes the single Instance once the game's phone
 * singletons exist, and Dispose undoes the hooks and objects the constructor made.
 */
using FourHire.Core;
using FourHire.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Employees;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;
using UnityEngine;
using UnityEngine.UI;

namespace FourHire.UI;

/// <summary>
/// One instance at a time lives in Instance; it owns the icon and root objects it creates and
/// removes them in Dispose.
/// </summary>
internal sealed class PhoneView : IDisposable
{
    /// <summary>
    /// Set by TryCreate and cleared by Dispose, so a null value means the view can be built again.
    /// </summary>
    internal static PhoneView Instance;

    readonly HomeScreen home;
    readonly AppsCanvas apps;
    readonly Phone phone;
    readonly GameObject root;
    readonly GameObject icon;
    readonly RectTransform surface;
    readonly RectTransform portrait;
    readonly RectTransform statusBand;
    /// <summary>
    /// Stretched over the content surface and handed to PhoneArt.FinishDecoration at the end of
    /// each Render.
    /// </summary>
    readonly Image decorativeBackground;
    /// <summary>
    /// The window for the current page; Render destroys it and replaces it on every redraw.
    /// </summary>
    RectTransform content;
    readonly Button iconButton;
    /// <summary>
    /// The three delegates are kept so that Dispose can remove the same instances it added.
    /// </summary>
    readonly Il2CppSystem.Action closeAction;
    readonly Il2CppSystem.Action openedAction;
    readonly GameInput.ExitDelegate exitAction;
    /// <summary>
    /// Copies of the phone's own clock and signal texts, with their placement stored as fractions
    /// of the home canvas.
    /// </summary>
    readonly List<NativeStatusLabel> statusLabels = [];
    /// <summary>
    /// Share of the view height given to the status band. CopyNativeStatus can raise it within .02
    /// to .08.
    /// </summary>
    float statusRatio = .035f;
    bool open;
    /// <summary>
    /// Starts true so the first Tick after Open draws the window even if Poll finds nothing new.
    /// </summary>
    bool dirty = true;
    /// <summary>
    /// realtimeSinceStartup time at which Tick may poll again; zero forces a poll on the next Tick.
    /// </summary>
    float nextPoll;
    /// <summary>
    /// Time at which the current notice expires; zero means no timed notice is pending.
    /// </summary>
    float noticeUntil;
    readonly KeyPressLatch shortcutPress = new();
    readonly KeyPressLatch escapePress = new();
    /// <summary>
    /// Snapshot from the last Poll. Every page reads it, and only Poll assigns it.
    /// </summary>
    List<Site> sites = [];
    Page page;
    /// <summary>
    /// The page a picker goes back to. Pick sets it.
    /// </summary>
    Page returnPage;
    /// <summary>
    /// Page index over sites, shared by the Network page and the pickers at three sites per page.
    /// </summary>
    int propertyPage;
    int workerPage;
    int wageWorkerPage;
    int wageChartPage;
    /// <summary>
    /// Id of the source site. Poll keeps it pointing at an existing site, or "" when there are no
    /// sites.
    /// </summary>
    string selected = "";
    string destination = "";
    /// <summary>
    /// Fingerprint of the last polled data. Render runs after a Poll only when this changes.
    /// </summary>
    string digest = "";
    /// <summary>
    /// Worker ids picked on the Move page. It is cleared whenever the source site changes.
    /// </summary>
    readonly HashSet<string> movers = [];
    /// <summary>
    /// Worker ids picked for manual wage payment. Poll drops any id that is no longer an unpaid
    /// worker.
    /// </summary>
    readonly HashSet<string> wageWorkers = [];
    /// <summary>
    /// Site filter for the wage worker list; "" shows workers from every site.
    /// </summary>
    string wageProperty = "";
    string notice = "";
    /// <summary>
    /// Index into GameService.Roles for the Hire page. It is also the index of the hire ring
    /// button.
    /// </summary>
    int role;
    int quantity = 1;
    float lastWidth;
    float lastHeight;
    /// <summary>
    /// Mugshot sprites by worker id, filled by RefreshPortraits. Poll also uses them in the digest.
    /// </summary>
    readonly Dictionary<string, Sprite> workerPortraits = [];
    /// <summary>
    /// Balance text in the header, updated in place by Poll. It is null while a notice takes its
    /// place.
    /// </summary>
    Text bankLabel;

    /// <summary>
    /// Min and Max are the label's corners as fractions of the home canvas rect. FontRatio is the
    /// font size divided by canvas height, so Fit can scale text to any view height.
    /// </summary>
    sealed record NativeStatusLabel(Text Source, Text Copy, Vector2 Min, Vector2 Max, float FontRatio);

    /// <summary>
    /// Resolves a font first because PhoneArt builds every text with PhoneArt.Font. It then builds
    /// root &gt; portrait &gt; (status band, content surface) and hides root. Last, it clones an
    /// icon and hooks phone and exit events. If no font can be found it throws before Instance is
    /// assigned, so TryCreate can be called again later.
    /// </summary>
    PhoneView(HomeScreen home, AppsCanvas apps, Phone phone)
    {
        this.home = home;
        this.apps = apps;
        this.phone = phone;
        // Tries the home clock's font, then the font of a label inside the app icon prefab, then
        // Unity's default font.
        PhoneArt.Font = home.timeText ? home.timeText.font : null;
        if (!PhoneArt.Font && home.appIconPrefab)
        {
            var label = home.appIconPrefab.GetComponentInChildren<Text>(true);
            if (label) PhoneArt.Font = label.font;
        }
        if (!PhoneArt.Font) PhoneArt.Font = Font.GetDefault();
        if (!PhoneArt.Font)
            throw new InvalidOperationException("The phone's native font is not available yet.");
        var parent = apps.canvas.transform;
        // Root stretches over the whole apps canvas, whatever size PhoneLayout gives it at
        // creation.
        root = PhoneArt.Group(parent, "4Hire.Phone", 0, 0, PhoneLayout.Width, PhoneLayout.Height).gameObject;
        root.GetComponent<RectTransform>().anchorMin = Vector2.zero;
        root.GetComponent<RectTransform>().anchorMax = Vector2.one;
        root.GetComponent<RectTransform>().offsetMin = root.GetComponent<RectTransform>().offsetMax = Vector2.zero;
        root.GetComponent<RectTransform>().pivot = new(.5f, .5f);
        // RectMask2D clips everything drawn under root to root's rectangle.
        root.AddComponent<RectMask2D>();
        var backdrop = PhoneArt.Image(root.transform, "backdrop-base", 0, 0, PhoneLayout.Width, PhoneLayout.Height);
        backdrop.preserveAspect = false;
        backdrop.rectTransform.anchorMin = Vector2.zero;
        backdrop.rectTransform.anchorMax = Vector2.one;
        backdrop.rectTransform.offsetMin = backdrop.rectTransform.offsetMax = Vector2.zero;
        // As a raycast target the backdrop catches clicks on empty areas of the app.
        backdrop.raycastTarget = true;
        // The viewport is centred and later turned and sized by Fit, so the app stays in portrait
        // while the phone is sideways.
        portrait = PhoneArt.Group(root.transform, "4Hire portrait viewport", 0, 0, PhoneLayout.Width, PhoneLayout.Height);
        portrait.anchorMin = portrait.anchorMax = new(.5f, .5f);
        portrait.pivot = new(.5f, .5f);
        portrait.anchoredPosition = Vector2.zero;
        // The status band starts 42 units high, and Fit resizes it from statusRatio.
        statusBand = PhoneArt.Group(portrait, "Native phone status", 0, 0, PhoneLayout.Width, 42);
        statusBand.gameObject.AddComponent<Image>().color = new(.12f, .13f, .13f, 1);
        // Copies the clock first, then the first other label whose trimmed text is exactly "5G";
        // any later matches are skipped by the break.
        CopyNativeStatus(home.timeText);
        foreach (Text label in home.GetComponentsInChildren<Text>(true))
            if (label != home.timeText && label.text?.Trim() == "5G")
            {
                CopyNativeStatus(label);
                break;
            }
        // The content surface keeps the PhoneLayout design size. Fit moves and scales it below the
        // status band.
        surface = PhoneArt.Group(portrait, "4Hire content surface", 0, 0, PhoneLayout.Width, PhoneLayout.Height);
        surface.anchorMin = surface.anchorMax = new(.5f, .5f);
        surface.pivot = new(.5f, .5f);
        surface.anchoredPosition = Vector2.zero;
        decorativeBackground = PhoneArt.Image(surface, "backdrop-lines", 0, 0, PhoneLayout.Width, PhoneLayout.Height);
        decorativeBackground.preserveAspect = false;
        // Root stays hidden until Open activates it.
        root.SetActive(false);

        // Uses the scroll view's icon holder when that path exists, or else the home screen's icon
        // container.
        var holder = home.transform.Find("AppIconsScrollView/Viewport/AppIcons");
        if (!holder) holder = home.appIconContainer;
        // The icon is a clone of the game's own icon prefab, so it looks like the other phone
        // apps.
        icon = UnityEngine.Object.Instantiate(home.appIconPrefab, holder);
        icon.name = "4Hire app icon";
        static void UpdateLabel(GameObject icon)
        {
            var label = icon.transform.Find("Label");
            if (label) label.GetComponent<Text>().text = "4Hire";
        }
        UpdateLabel(icon);
        // Replaces the cloned icon's picture with the 4Hire sprite, if the prefab has a Mask/Image
        // child.
        var mask = icon.transform.Find("Mask/Image");
        if (mask)
        {
            var image = mask.GetComponent<Image>();
            image.sprite = PhoneArt.Sprite("app-icon");
            image.color = Color.white;
            image.preserveAspect = true;
        }
        var notifications = icon.transform.Find("Notifications");
        if (notifications) notifications.gameObject.SetActive(false);
        iconButton = icon.GetComponent<Button>();
        // Clears any listeners added through code before making Open the click handler.
        iconButton.onClick.RemoveAllListeners();
        iconButton.onClick.AddListener(new Action(Open));
        // Registers the button with the home screen's icon list. Dispose removes it from that
        // list.
        home.appIcons.Add(iconButton);
        closeAction = new Action(Close);
        openedAction = new Action(RestorePhoneHome);
        // Both closeApps and onPhoneClosed run Close, so the app shuts whenever the game closes
        // apps or the phone.
        phone.closeApps += closeAction;
        phone.onPhoneClosed += closeAction;
        phone.onPhoneOpened += openedAction;
        // The exit delegate wraps HandleExit so that the game's exit input (Escape) can close the
        // app.
        exitAction = new Action<ExitAction>(HandleExit);
        GameInput.RegisterExitListener(exitAction, 1);
    }

    /// <summary>
    /// Maps the source text's world rectangle into fractions of the home canvas. It only copies
    /// texts in the top strip. For example, on a canvas 1000 high with yMin −500, a label whose
    /// bottom sits at local y 460 gives min.y = .96 and passes. The band ratio then becomes
    /// max(.035, .04) = .04.
    /// </summary>
    void CopyNativeStatus(Text source)
    {
        if (!source) return;
        var canvas = home.canvas.GetComponent<RectTransform>();
        var screen = canvas.rect;
        // A canvas with no size yet would cause division by zero, so nothing is copied.
        if (screen.width <= 0 || screen.height <= 0) return;
        var corners = new Il2CppStructArray<Vector3>(4);
        // GetWorldCorners fills the corners clockwise from bottom-left, so index 0 is bottom-left
        // and index 2 is top-right.
        source.rectTransform.GetWorldCorners(corners);
        var localMin = canvas.InverseTransformPoint(corners[0]);
        var localMax = canvas.InverseTransformPoint(corners[2]);
        var min = new Vector2((localMin.x - screen.xMin) / screen.width, (localMin.y - screen.yMin) / screen.height);
        var max = new Vector2((localMax.x - screen.xMin) / screen.width, (localMax.y - screen.yMin) / screen.height);
        // Skips labels whose bottom is below 85% of the screen height, and labels with zero or
        // inverted size.
        if (min.y < .85f || max.y <= min.y || max.x <= min.x) return;
        // The copy is parented to the portrait viewport, so it turns with the app in landscape.
        var copy = UnityEngine.Object.Instantiate(source.gameObject, portrait).GetComponent<Text>();
        copy.name = "4Hire native status text";
        copy.gameObject.SetActive(true);
        copy.raycastTarget = false;
        copy.resizeTextForBestFit = false;
        // Covers a label scaled differently from its canvas. A 20-point font at scale 1 on a
        // 1000-high canvas stores .02, and Fit later turns that into 24 points for a 1200-high
        // view.
        float scale = Mathf.Abs(source.rectTransform.lossyScale.y / canvas.lossyScale.y);
        statusLabels.Add(new(source, copy, min, max, source.fontSize * scale / screen.height));
        // A band must at least cover the highest copied label: 1 − min.y is how far down from the
        // top that label reaches.
        statusRatio = Math.Clamp(Math.Max(statusRatio, 1 - min.y), .02f, .08f);
    }

    /// <summary>
    /// Returns true if a view already exists or was just built. It returns false while any of the
    /// three phone singletons is missing, so callers can retry later.
    /// </summary>
    internal static bool TryCreate()
    {
        if (Instance != null) return true;
        if (!PlayerSingleton<HomeScreen>.InstanceExists ||
            !PlayerSingleton<AppsCanvas>.InstanceExists ||
            !PlayerSingleton<Phone>.InstanceExists)
            return false;
        Instance = new(PlayerSingleton<HomeScreen>.Instance,
            PlayerSingleton<AppsCanvas>.Instance,
            PlayerSingleton<Phone>.Instance);
        return true;
    }

    /// <summary>
    /// Does nothing until GameService is ready, when the phone is closed and cannot open, or while
    /// the player is sleeping. Otherwise it takes over the phone: another active app is asked to
    /// close, and the phone is forced open and upright. The home screen is swapped for the apps
    /// canvas and root becomes Phone.ActiveApp. The immediate Poll, Fit and Render show current
    /// data on the first visible frame.
    /// </summary>
    void Open()
    {
        if (!GameService.Ready || (!phone.IsOpen && !phone.isOpenable) ||
            (NetworkSingleton<Il2CppScheduleOne.GameTime.SleepController>.InstanceExists &&
             NetworkSingleton<Il2CppScheduleOne.GameTime.SleepController>.Instance.IsSleepInProgress))
            return;
        // Asks any other running app to close before this one claims Phone.ActiveApp.
        if (Phone.ActiveApp && Phone.ActiveApp != root) phone.RequestCloseApp();
        if (!phone.IsOpen) phone.SetIsOpen(true);
        phone.SetIsHorizontal(false);
        phone.SetLookOffsetMultiplier(1);
        apps.SetIsOpen(true);
        home.SetIsOpen(false);
        if (Singleton<GameplayMenuInterface>.InstanceExists) Singleton<GameplayMenuInterface>.Instance.Close();
        Phone.ActiveApp = root;
        root.SetActive(true);
        // Last sibling draws above the other apps on the apps canvas.
        root.transform.SetAsLastSibling();
        open = true;
        dirty = true;
        // Resetting nextPoll means the Poll below runs now and schedules the next poll one second
        // later.
        nextPoll = 0;
        Poll();
        Fit();
        Render();
    }

    /// <summary>
    /// Returns at once if the app is not open. If another app has already claimed Phone.ActiveApp,
    /// it only hides itself and leaves that app's screen in place. Otherwise it gives the phone
    /// back its home screen, and also the gameplay menu if the phone is still open.
    /// </summary>
    void Close()
    {
        if (!open) return;
        open = false;
        PhoneArt.ResetHover();
        var owns = Phone.ActiveApp == root;
        if (root) root.SetActive(false);
        if (owns) Phone.ActiveApp = null;
        if (!owns && Phone.ActiveApp) return; // another phone app remains visible
        // Unity's destroyed-object checks stop teardown from touching phone parts that no longer
        // exist.
        if (!phone || !apps || !home) return;
        phone.SetIsHorizontal(false);
        phone.SetLookOffsetMultiplier(1);
        apps.SetIsOpen(false);
        home.SetIsOpen(true);
        if (phone.IsOpen && Singleton<GameplayMenuInterface>.InstanceExists)
            Singleton<GameplayMenuInterface>.Instance.Open();
    }

    /// <summary>
    /// Runs when the phone opens. It puts the home screen and gameplay menu back only when neither
    /// this app nor any other app holds the phone.
    /// </summary>
    void RestorePhoneHome()
    {
        if (open || Phone.ActiveApp || !phone || !apps || !home) return;
        apps.SetIsOpen(false);
        home.SetIsOpen(true);
        phone.SetIsHorizontal(false);
        phone.SetLookOffsetMultiplier(1);
        if (Singleton<GameplayMenuInterface>.InstanceExists)
            Singleton<GameplayMenuInterface>.Instance.Open();
    }

    /// <summary>
    /// Called from outside the class. The shortcut is checked before the open test so it can both
    /// open and close the app. While open, the app closes if another app or a closed phone took
    /// over. Escape returns to Network, or closes the app from Network. Polling is limited to once
    /// a second, and Render only runs when dirty is set.
    /// </summary>
    internal void Tick()
    {
        if (Pressed(Settings.OpenKey.Value, shortcutPress))
        {
            if (open) Close();
            else Open();
            return;
        }
        if (!open) return;
        // Ownership lost without Close being called, such as another app taking Phone.ActiveApp,
        // still resets the open flag here.
        if (Phone.ActiveApp != root || !phone.IsOpen) { Close(); return; }
        if (Pressed(KeyCode.Escape, escapePress))
        {
            if (page == Page.Network) Close();
            else Navigate(Page.Network);
            return;
        }
        if (Time.realtimeSinceStartup >= nextPoll) Poll();
        Fit();
        // An expired notice is cleared and the header is redrawn to show the title and balance
        // again.
        if (noticeUntil > 0 && Time.realtimeSinceStartup >= noticeUntil)
        {
            noticeUntil = 0;
            notice = "";
            dirty = true;
        }
        if (dirty) Render();
        PhoneArt.TickHover(Time.unscaledDeltaTime);
    }

    /// <summary>
    /// Forces both a data reload and a redraw on the next Tick.
    /// </summary>
    internal void Refresh()
    {
        dirty = true;
        nextPoll = 0;
    }

    /// <summary>
    /// Drops any notice text in the old language and clears the digest before the forced refresh.
    /// </summary>
    internal void LanguageChanged()
    {
        notice = "";
        noticeUntil = 0;
        digest = "";
        Refresh();
    }

    /// <summary>
    /// Shows the message in the header for seven seconds of real time, in place of the title and
    /// balance. It also forces a reload, so the result of an action appears at once.
    /// </summary>
    internal void Notice(string message)
    {
        notice = message;
        noticeUntil = Time.realtimeSinceStartup + 7;
        Refresh();
    }

    /// <summary>
    /// Reloads sites and portraits, then repairs state that pointed at things now gone. A missing
    /// selected site falls back to the first site, or to "" when there are none. Wage selections
    /// are cut to workers who are still unpaid, and a wage filter for a removed site is reset. A
    /// digest of the displayed data decides whether to redraw. The balance and status copies are
    /// updated in place without a redraw.
    /// </summary>
    void Poll()
    {
        nextPoll = Time.realtimeSinceStartup + 1;
        sites = GameService.Sites();
        RefreshPortraits();
        if (sites.All(x => x.Id != selected)) selected = sites.FirstOrDefault()?.Id ?? "";
        var unpaid = sites.SelectMany(s => s.Workers).Where(w => !w.Paid).Select(w => w.Id).ToHashSet();
        // A worker who was paid or left is dropped from the manual wage selection, so totals never
        // count them.
        wageWorkers.RemoveWhere(id => !unpaid.Contains(id));
        if (!string.IsNullOrEmpty(wageProperty) && sites.All(s => s.Id != wageProperty))
        {
            wageProperty = "";
            wageWorkerPage = 0;
        }
        // Includes each portrait's instance id, so a mugshot that loads after the first draw still
        // triggers a redraw.
        var nextDigest = string.Join("|", sites.Select(s =>
            s.Id + s.Name + s.Capacity + string.Join(",", s.Workers.Select(w => w.Id + w.Name + w.Role + w.Paid + w.Wage + ":" + (WorkerPortrait(w)?.GetInstanceID() ?? 0)))))
            + L.Language + Settings.AutoPay.Value + Settings.WagePaymentSource.Value
            + Settings.HirePaymentSource.Value + Settings.Housing.Value + Settings.Overnight.Value + GameService.WorkersBusy;
        // Adds the single-worker fee and wage for each role, so a price change also changes the
        // digest.
        for (var index = 0; index < GameService.Roles.Length; index++)
        {
            var quote = GameService.HiringPrice(index, 1);
            nextDigest += "|" + quote.FirstFee + ":" + quote.DailyWage;
        }
        if (nextDigest != digest)
        {
            digest = nextDigest;
            dirty = true;
        }
        // The null test covers the header showing a notice. The Unity test covers a label
        // destroyed with the previous window.
        if (bankLabel != null && bankLabel)
            bankLabel.text = GameService.Cash(GameService.Money.onlineBalance);
        foreach (var item in statusLabels)
            if (item.Source && item.Copy)
                item.Copy.text = L.PhoneStatus(item.Source.text);
    }

    /// <summary>
    /// Ignores size changes under half a unit. In landscape, for example 1600×900, the viewport is
    /// turned 90° and given 900×1600, so content stays upright. With viewHeight 1600 and
    /// statusRatio .04 the band is 64 high, and the surface moves down 32. The surface is then
    /// scaled evenly to fit both the width and the height left under the band.
    /// </summary>
    void Fit()
    {
        var rect = root.GetComponent<RectTransform>();
        float width = Mathf.Abs(rect.rect.width), height = Mathf.Abs(rect.rect.height);
        if (Math.Abs(width - lastWidth) < .5f && Math.Abs(height - lastHeight) < .5f) return;
        lastWidth = width;
        lastHeight = height;
        bool landscape = width > height;
        var viewWidth = landscape ? height : width;
        var viewHeight = landscape ? width : height;
        portrait.localRotation = Quaternion.Euler(0, 0, landscape ? 90 : 0);
        portrait.sizeDelta = new(viewWidth, viewHeight);
        var statusHeight = viewHeight * statusRatio;
        statusBand.sizeDelta = new(viewWidth, statusHeight);
        foreach (var item in statusLabels)
        {
            var rt = item.Copy.rectTransform;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = Vector2.zero;
            rt.localScale = Vector3.one;
            rt.localRotation = Quaternion.identity;
            // Status copies are placed from the bottom-left using their stored fractions of the
            // current view size.
            rt.anchoredPosition = new(item.Min.x * viewWidth, item.Min.y * viewHeight);
            rt.sizeDelta = new((item.Max.x - item.Min.x) * viewWidth, (item.Max.y - item.Min.y) * viewHeight);
            // Font size is at least 1, so a tiny view never gives a zero or negative size.
            item.Copy.fontSize = Math.Max(1, (int)Math.Round(item.FontRatio * viewHeight));
        }
        surface.anchoredPosition = new(0, -statusHeight / 2);
        surface.localScale = Vector3.one * Math.Min(viewWidth / PhoneLayout.Width, (viewHeight - statusHeight) / PhoneLayout.Height);
    }

    /// <summary>
    /// Null when nothing is selected or the selected site has gone.
    /// </summary>
    Site Source => sites.FirstOrDefault(x => x.Id == selected);
    /// <summary>
    /// A destination equal to the source site counts as no destination.
    /// </summary>
    Site Destination => sites.FirstOrDefault(x => x.Id == destination && x.Id != selected);

    /// <summary>
    /// Going to Network opens the property page that shows the selected site. With three per page,
    /// index 4 gives page 1, and a missing site (index −1) gives page 0.
    /// </summary>
    void Navigate(Page target)
    {
        page = target;
        dirty = true;
        propertyPage = target == Page.Network
            ? Math.Max(0, sites.FindIndex(s => s.Id == selected)) / 3
            : 0;
    }

    /// <summary>
    /// On Network, turning the page also selects the first site on the new page, which drops any
    /// Move selection and resets the worker page. On other pages only the index changes.
    /// </summary>
    void PropertyPage(int value, int size)
    {
        propertyPage = value;
        if (page == Page.Network)
        {
            var property = sites.Skip(value * size).FirstOrDefault();
            if (property != null)
            {
                selected = property.Id;
                movers.Clear();
                workerPage = 0;
            }
        }
        dirty = true;
    }

    /// <summary>
    /// Remembers the current page so the picker's choice or Back button can return to it.
    /// </summary>
    void Pick(Page picker)
    {
        returnPage = page;
        page = picker;
        propertyPage = 0;
        dirty = true;
    }

    /// <summary>
    /// Whatever message the action returns, or the message of any exception it throws, becomes the
    /// notice.
    /// </summary>
    void Do(Func<string> action)
    {
        try { Notice(action()); }
        catch (Exception error) { Notice(error.Message); }
    }

    /// <summary>
    /// Clears dirty first, so a step during this render (such as Paging correcting a page) can
    /// request one more pass. The old window is hidden before Destroy because Unity destroys
    /// objects only at the end of the frame. With no sites, every page except Rules shows the empty
    /// network view. Pages not named in the switch are picker pages.
    /// </summary>
    void Render()
    {
        dirty = false;
        if (content != null && content) { content.gameObject.SetActive(false); UnityEngine.Object.Destroy(content.gameObject); }
        content = PhoneArt.Group(surface, "4Hire window", 0, 0, PhoneLayout.Width, PhoneLayout.Height);
        PhoneArt.BeginDecoration(content);
        Header();
        // This guard lets Hire and Move assume a source. Whenever sites is non-empty, Poll has
        // already set selected to one of them.
        if (sites.Count == 0 && page != Page.Rules)
        {
            PhoneArt.Text(content, L.T("network"), 70, 160, 580, 70, 38, null, true);
            PhoneArt.Ring(content, 360, 475, 280, PhoneArt.Mint, true);
            PhoneArt.Image(content, "house", 295, 360, 130, 110, PhoneArt.Mint);
            PhoneArt.Text(content, L.T("network.empty"), 170, 485, 380, 80, 26, null, true);
            PhoneArt.Text(content, L.T("network.empty.detail"), 110, 690, 500, 90, 24, PhoneArt.Muted);
        }
        else
            switch (page)
            {
                case Page.Network: Network(); break;
                case Page.Hire: Hire(); break;
                case Page.Move: Move(); break;
                case Page.Wages: Wages(); break;
                case Page.ChooseEmployees: WageEmployees(); break;
                case Page.Rules: Rules(); break;
                default: Picker(); break;
            }
        Navigation();
        PhoneArt.FinishDecoration(decorativeBackground);
    }

    /// <summary>
    /// The back pill closes the app from Network and returns to Network from any other page. A
    /// notice takes the place of the title and balance. bankLabel is cleared then, so Poll does not
    /// write to a text that is not on screen.
    /// </summary>
    void Header()
    {
        var back = PhoneArt.Button(content, "", 20, 37, 180, 58, () => { if (page == Page.Network) Close(); else Navigate(Page.Network); }, Color.white, 24, true, "pill");
        PhoneArt.Image(back.transform, "orb-mint", -13, -12, 84, 84);
        PhoneArt.Image(back.transform, "home", 10, 9, 40, 40, PhoneArt.Mint);
        PhoneArt.Text(back.transform, L.T("home"), 57, 0, 110, 58, 30, PhoneArt.White, true);
        if (!string.IsNullOrEmpty(notice))
        {
            PhoneArt.Image(content, "pill", 213, 17, 487, 82, Color.white);
            PhoneArt.Text(content, notice, 230, 21, 453, 74, 22, PhoneArt.Peach, true);
            bankLabel = null;
            return;
        }
        // Rich text tints only the "4" of the title.
        PhoneArt.Text(content, "<color=#CAFF64>4</color>Hire", 240, 17, 240, 82, 64, PhoneArt.White, true);
        PhoneArt.Image(content, "pill", 525, 40, 175, 58, Color.white);
        bankLabel = PhoneArt.Text(content, GameService.Cash(GameService.Money.onlineBalance), 531, 42, 163, 54, 32, PhoneArt.Lime, true);
    }

    static string SiteIcon(Site site) => PropertyIconPolicy.For(site.Id, site.Name);

    /// <summary>
    /// Shows up to three sites from the current page. The selected site, or else the first one, is
    /// moved to index 0, which gets the first layout slot and up to four worker badges. For
    /// example, [A, B, C] with B selected becomes [B, A, C]. Sites are drawn from the last to the
    /// first, so index 0 is drawn last and sits on top.
    /// </summary>
    void Network()
    {
        PhoneArt.Text(content, L.T("network"), 60, 120, 600, 70, 46, null, true);
        PhoneArt.Text(content, L.T("network.summary", L.Properties(sites.Count), L.Workers(sites.Sum(s => s.Workers.Count))), 60, 188, 600, 36, 25, PhoneArt.Muted, true);
        var visible = sites.Skip(propertyPage * 3).Take(3).ToList();
        var focus = visible.FirstOrDefault(x => x.Id == selected) ?? visible.FirstOrDefault();
        if (focus != null) visible = [focus, .. visible.Where(x => x.Id != focus.Id)];
        var positions = PhoneLayout.Network(visible.Count);
        for (var index = visible.Count - 1; index >= 0; index--)
        {
            var site = visible[index];
            var position = positions[index];
            PhoneArt.Node(content, position.X, position.Y, position.Diameter,
                SiteIcon(site), site.Name, site.Workers.Count + " / " + site.Capacity,
                site.Id == selected ? L.Free(site.Free) : "", site.Id == selected, () => { selected = site.Id; movers.Clear(); workerPage = 0; dirty = true; });
            if (index != 0) continue;
            var crew = site.Workers.Take(4).ToList();
            var badges = PhoneLayout.WorkerBadges(position, crew.Count);
            for (var badge = 0; badge < crew.Count; badge++)
            {
                float cx = badges[badge].X, cy = badges[badge].Y;
                PhoneArt.Image(content, "orb-mint", cx - 34, cy - 34, 68, 68);
                PhoneArt.WorkerFace(content, WorkerPortrait(crew[badge]),
                    Initials(crew[badge].Name), cx - 25, cy - 25, 50, null);
            }
        }
        var source = Source;
        // The daily wage pill for the selected site opens the source picker.
        if (source != null)
            PhoneArt.Text(PhoneArt.Button(content, "", 160, 866, 400, 66, () => Pick(Page.ChooseSource), Color.white, 24, true, "pill").transform,
                L.T("wages.daily", GameService.Cash(source.Daily)), 10, 4, 380, 58, 27, PhoneArt.Peach, true);
        Paging(sites.Count, 3, ref propertyPage, 787);
    }

    /// <summary>
    /// Shows the source site, four fixed role buttons, a quantity stepper and the price. Choosing a
    /// role sets quantity back to 1. Quantity is clamped to the free slots on every render. The
    /// stepper callbacks read Source again when clicked, in case the site changed. The hire button
    /// sends the total shown on screen, and only the host can use it when workers are not busy and
    /// a slot is free.
    /// </summary>
    void Hire()
    {
        var source = Source!;
        PhoneArt.Text(content, L.T("hire.title"), 90, 115, 540, 70, 46, null, true);
        var area = PhoneLayout.HireProperty;
        var property = PhoneArt.Button(content, "", area.X, area.Y, area.Width, area.Height, () => Pick(Page.ChooseSource), null, 24, true, "pill-active");
        PhoneArt.Image(property.transform, SiteIcon(source), 26, 21, 58, 46, PhoneArt.Mint);
        PhoneArt.Text(property.transform, source.Name, 100, 7, 270, 42, 32, null, true, TextAnchor.MiddleLeft);
        PhoneArt.Text(property.transform, L.Free(source.Free), 100, 49, 270, 30, 22, PhoneArt.Mint, false, TextAnchor.MiddleLeft);
        var change = PhoneArt.Image(property.transform, "action", 390, 19, 170, 50, Color.white);
        PhoneArt.Text(change.transform, L.T("change"), 10, 0, 118, 50, 26, PhoneArt.Ink, true);
        PhoneArt.Text(change.transform, "›", 127, 0, 30, 50, 35, PhoneArt.Ink, true);
        // The Change image becomes the button's target graphic, so it carries the button's visual
        // states.
        property.targetGraphic = change;
        PhoneArt.Image(content, "hire-ring", 110, 272, 500, 500, Color.white);
        // The icons are listed in the same order as the first four entries of GameService.Roles
        // and PhoneLayout.HireRoles.
        var icons = new[] { "leaf", "box", "flask", "broom" };
        var nodes = PhoneLayout.HireRoles;
        for (var index = 0; index < 4; index++)
        {
            int choice = index;
            var node = nodes[index];
            var option = PhoneArt.Button(content, "", node.X - node.Diameter / 2, node.Y - node.Diameter / 2, node.Diameter, node.Diameter,
                () => { role = choice; quantity = 1; dirty = true; }, Color.white, 24, true,
                index == role ? "orb-lime" : "orb-mint");
            PhoneArt.Image(option.transform, icons[index], 52, 30, 72, 66, index == role ? PhoneArt.Lime : PhoneArt.Mint);
            PhoneArt.Text(option.transform, L.Role(GameService.Roles[index]), 10, 103, 156, 43, 28, null, true);
        }
        var prefab = GameService.Prefab(role);
        quantity = HireQuantity.Clamp(quantity, source.Free);
        PhoneArt.Button(content, "−", 253, 478, 64, 64, () => { quantity = HireQuantity.Step(quantity, -1, Source?.Free ?? 0); dirty = true; }, Color.white, 38, HireQuantity.CanDecrease(quantity), "orb-mint");
        PhoneArt.Text(content, quantity.ToString(), 317, 462, 86, 95, 68, PhoneArt.Lime, true);
        PhoneArt.Button(content, "+", 403, 478, 64, 64, () => { quantity = HireQuantity.Step(quantity, 1, Source?.Free ?? 0); dirty = true; }, Color.white, 38, HireQuantity.CanIncrease(quantity, source.Free), "orb-mint");
        PhoneArt.Text(content, HireQuantity.Hint(source.Free), 200, 613, 320, 25, 17, PhoneArt.Muted);
        // No price or hire button is shown when the chosen role has no prefab.
        if (prefab)
        {
            var quote = GameService.HiringPrice(role, quantity);
            // quote.Varies picks the "from" wording; otherwise the fee is shown as a price per
            // worker.
            PhoneArt.Text(content, L.T(quote.Varies ? "hire.price.from" : "hire.price.each", GameService.Cash(quote.FirstFee)) + "\n" + L.T("daily", GameService.Cash(quote.DailyWage)), 240, 558, 240, 49, 20, PhoneArt.Mint, true);
            PhoneArt.Image(content, "pill", 120, 814, 480, 72, Color.white);
            PhoneArt.Text(content, L.T("hire.summary", L.Workers(quantity), GameService.Cash(quote.DailyWage * quantity)), 130, 824, 460, 50, 27, PhoneArt.Peach, true);
            var payment = L.Source(Settings.HirePaymentSource.Value);
            PhoneArt.Button(content, L.T("hire.action", quantity, GameService.Cash(quote.Total), payment), 90, PhoneLayout.ActionY, 540, PhoneLayout.ActionHeight, () => Do(() => GameService.Hire(source.Id, role, quantity, quote.Total)),
                Color.white, 32, GameService.Host && !GameService.WorkersBusy && source.Free > 0, "action");
        }
    }

    /// <summary>
    /// Note the two names: this.destination is the stored id and the local destination is the
    /// resolved Site. If the stored id is unset, equal to the source, or gone, it falls back to the
    /// first other site. With none, the id becomes "" and only the Choose button is drawn.
    /// </summary>
    void Move()
    {
        var source = Source!;
        if (Destination == null)
            this.destination = sites.FirstOrDefault(x => x.Id != selected)?.Id ?? "";
        var destination = Destination;
        PhoneArt.Text(content, L.T("move.title"), 90, 115, 540, 70, 46, null, true);
        PhoneArt.Image(content, "transfer-arrow", 270, 245, 250, 180, Color.white);
        PhoneArt.Node(content, 170, 315, 255, SiteIcon(source), source.Name, source.Workers.Count + "/" + source.Capacity, L.T("move.from"), true, () => Pick(Page.ChooseSource));
        if (destination != null)
        {
            PhoneArt.Node(content, 555, 450, 250, SiteIcon(destination), destination.Name, destination.Workers.Count + "/" + destination.Capacity, L.Free(destination.Free), false, () => Pick(Page.ChooseDestination));
            PhoneArt.Button(content, L.T("change"), 458, 553, 145, 43, () => Pick(Page.ChooseDestination), null, 21, true, "pill");
        }
        else PhoneArt.Button(content, L.T("destination.choose"), 365, 387, 300, 80, () => Pick(Page.ChooseDestination), null, 24, true, "pill");
        var roster = source.Workers.Skip(workerPage * 4).Take(4).ToList();
        for (var index = 0; index < roster.Count; index++)
        {
            var worker = roster[index];
            bool chosen = movers.Contains(worker.Id);
            // Four slots per page at x 100, 274, 448 and 622. Odd slots sit 30 lower, giving a
            // zigzag.
            float x = 100 + index * 174, y = 650 + (index % 2 == 0 ? 0 : 30);
            // HashSet.Add returns false for an id already present, so a second tap removes the
            // worker again.
            var face = PhoneArt.Button(content, "", x - 58, y - 58, 116, 116, () => { if (!movers.Add(worker.Id)) movers.Remove(worker.Id); dirty = true; }, Color.white, 24, true, chosen ? "orb-lime" : "orb-mint");
            PhoneArt.WorkerFace(face.transform, WorkerPortrait(worker),
                Initials(worker.Name), 16, 16, 84, face);
            if (chosen) PhoneArt.Text(face.transform, "✓", 80, 0, 35, 35, 25, PhoneArt.Lime, true);
            PhoneArt.Text(content, worker.Name, x - 80, y + 63, 160, 39, 24, null, true);
            PhoneArt.Text(content, L.Role(worker.Role), x - 80, y + 101, 160, 31, 20, PhoneArt.Mint);
        }
        Paging(source.Workers.Count, 4, ref workerPage, 833, true);
        // Only movers that still belong to the source site count towards the number shown and the
        // capacity check.
        var count = source.Workers.Count(w => movers.Contains(w.Id));
        PhoneArt.Button(content, L.T("move.action", L.Workers(count)), 90, PhoneLayout.ActionY, 540, PhoneLayout.ActionHeight, () => Do(() =>
        {
            // Movers are cleared only after Transfer returns. If it throws, the selection stays
            // and Do shows the error.
            var result = GameService.Transfer(source.Id, this.destination, movers);
            movers.Clear();
            return result;
        }), PhoneArt.Lime, 29,
            GameService.Host && !GameService.WorkersBusy && destination != null && CapacityPolicy.TransferAllowed(source.Id, this.destination, count, destination.Capacity, destination.Workers.Count), "pill");
    }

    /// <summary>
    /// In automatic mode the chart covers every site. In manual mode it covers only sites with
    /// chosen unpaid workers, each copied with just those workers. Each slice is a radial fill
    /// starting at the top, turned by −Start×360°. For example, Start .25 and Fraction .5 turn the
    /// fill 90° clockwise, so it runs from three o'clock past six to nine. The nine palette colours
    /// repeat after the ninth slice.
    /// </summary>
    void Wages()
    {
        PhoneArt.Text(content, L.T("wages"), 90, 115, 540, 70, 46, null, true);
        var automatic = Settings.AutoPay.Value;
        var selectedWorkers = sites.SelectMany(s => s.Workers)
            .Where(w => !w.Paid && wageWorkers.Contains(w.Id))
            .ToList();
        float selectedDue = selectedWorkers.Sum(w => w.Wage);
        var payableSites = automatic
            ? sites
            : sites.Select(site => site with { Workers = site.Workers.Where(w => !w.Paid && wageWorkers.Contains(w.Id)).ToList() })
                .Where(site => site.Workers.Count > 0)
                .ToList();
        var chart = WageChart.Create(payableSites.Select(s => new WageChartEntry(s.Id, s.Name, s.Daily)));
        float unpaid = payableSites.Sum(s => s.Due);
        PhoneArt.Ring(content, 360, 435, 480, PhoneArt.Muted, false);
        var palette = new[]
        {
            PhoneArt.Mint, PhoneArt.Peach, new(.35f, .8f, .78f), new(.74f, .66f, .93f),
            new(.8f, .94f, .39f), new(.46f, .72f, .96f), new(.97f, .62f, .72f), new(.92f, .86f, .54f),
            new(.72f, .83f, .84f)
        };
        for (var index = 0; index < chart.Slices.Count; index++)
        {
            var slice = chart.Slices[index];
            // Empty slices draw no arc, but they keep their palette index, so the colours stay
            // matched to the nodes below.
            if (slice.Fraction <= 0) continue;
            var arc = PhoneArt.Image(content, "donut", 120, 195, 480, 480, palette[index % palette.Length]);
            arc.rectTransform.pivot = new(.5f, .5f);
            arc.rectTransform.anchoredPosition = new(360, -435);
            arc.type = Image.Type.Filled;
            arc.fillMethod = Image.FillMethod.Radial360;
            arc.fillOrigin = (int)Image.Origin360.Top;
            arc.fillClockwise = true;
            arc.fillAmount = (float)slice.Fraction;
            arc.rectTransform.localRotation = Quaternion.Euler(0, 0, (float)(-slice.Start * 360));
        }
        PhoneArt.Image(content, "disc", 205, 280, 310, 310, PhoneArt.Ink);
        var summary = PhoneArt.Group(content, "Wage summary", 0, 0, PhoneLayout.Width, PhoneLayout.Height);
        PhoneArt.Image(summary, "bank", 328, 315, 64, 58, PhoneArt.Lime);
        PhoneArt.Text(summary, GameService.Cash((float)chart.Total), 220, 386, 280, 83, 59, PhoneArt.Lime, true);
        PhoneArt.Text(summary, L.T(automatic ? "wages.caption" : "wages.caption.selected"), 235, 473, 250, 37, 25, PhoneArt.Mint);
        PhoneArt.Text(summary, automatic ? L.T("wages.unpaid", GameService.Cash(unpaid)) : L.Workers(selectedWorkers.Count), 200, 521, 320, 40, 23, PhoneArt.Peach, true);
        var details = new List<(Button Node, GameObject Panel)>();
        // Chart nodes are shown four per page: 9 slices give (9+3)/4 = 3 pages, and the last page
        // shows one node.
        int pageCount = Math.Max(1, (chart.Slices.Count + 3) / 4);
        wageChartPage = Math.Clamp(wageChartPage, 0, pageCount - 1);
        var visible = Math.Min(4, chart.Slices.Count - wageChartPage * 4);
        for (var index = 0; index < visible; index++)
        {
            var absoluteIndex = wageChartPage * 4 + index;
            var slice = chart.Slices[absoluteIndex];
            var perimeter = PhoneLayout.WageProperties[index];
            // Each slice is paired with the payable site at the same index.
            var site = payableSites[absoluteIndex];
            var color = palette[absoluteIndex % palette.Length];
            // A slice with some wage that rounds to zero tenths shows the "small" text. Otherwise
            // 125 tenths reads "12.5%" and 120 reads "12%".
            var share = slice.Daily > 0 && slice.PercentTenths == 0
                ? L.T("wages.chart.small")
                : (slice.PercentTenths / 10.0).ToString("0.#", L.Culture) + "%";
            var node = PhoneArt.Button(content, "", perimeter.X - perimeter.Diameter / 2, perimeter.Y - perimeter.Diameter / 2,
                    perimeter.Diameter, perimeter.Diameter, () => { }, Color.white, 24, true, "orb-mint");
            PhoneArt.Image(node.transform, SiteIcon(site), 25, 14, 40, 36, color);
            PhoneArt.Text(node.transform, share, 6, 53, 78, 28, 22, color, true);
            var panel = PhoneArt.Group(content, "Property wage details", 0, 0, PhoneLayout.Width, PhoneLayout.Height);
            PhoneArt.Text(panel, slice.Name, 230, 322, 260, 76, 32, PhoneArt.White, true);
            PhoneArt.Text(panel, L.T("daily", GameService.Cash((float)slice.Daily)), 225, 410, 270, 68, 40, color, true);
            PhoneArt.Text(panel, L.T(automatic ? "wages.chart.share" : "wages.chart.share.selected", share), 225, 490, 270, 58, 24, PhoneArt.Mint);
            details.Add((node, panel.gameObject));
        }
        PhoneArt.InspectOnHover(summary.gameObject, details);
        if (pageCount > 1)
        {
            // The current page is copied into a local, so the arrows step from the page that was
            // drawn and wrap at both ends.
            int chartPage = wageChartPage;
            PhoneArt.Button(content, "‹", 20, 685, 46, 48, () => { wageChartPage = (chartPage + pageCount - 1) % pageCount; dirty = true; }, null, 29, true, "pill");
            PhoneArt.Button(content, "›", 654, 685, 46, 48, () => { wageChartPage = (chartPage + 1) % pageCount; dirty = true; }, null, 29, true, "pill");
        }
        var paymentSource = L.Source(Settings.WagePaymentSource.Value);
        if (!automatic && selectedWorkers.Count > 0)
            PhoneArt.Button(content, L.T("wages.selected", selectedWorkers.Count), 125, 758, 470, 44,
                () => Navigate(Page.ChooseEmployees), null, 22, true, "pill");
        else if (automatic)
            PhoneArt.Text(content, L.T("properties.all"), 125, 758, 470, 44, 22, PhoneArt.Muted);
        // The mode buttons only save the setting. AutoPay is part of the digest, so the next Poll
        // redraws the page.
        PhoneArt.Button(content, L.T("wages.manual", paymentSource), 60, 814, 285, 68, () =>
        {
            Settings.AutoPay.Value = false;
            Settings.Save();
        }, Color.white, 24, GameService.Host, Settings.AutoPay.Value ? "pill" : "pill-active");
        PhoneArt.Button(content, L.T("wages.auto", paymentSource), 370, 814, 290, 68, () =>
        {
            Settings.AutoPay.Value = true;
            Settings.Save();
        }, Color.white, 24, GameService.Host, Settings.AutoPay.Value ? "pill-active" : "pill");
        string label = automatic
            ? L.T("wages.pay", GameService.Cash(unpaid))
            : selectedWorkers.Count == 0
                ? L.T("wages.choose")
                : L.T("wages.pay.selected", L.Workers(selectedWorkers.Count), GameService.Cash(selectedDue));
        // In manual mode with nobody chosen, the button opens the employee chooser instead of
        // paying. That is why it stays enabled for the host in manual mode.
        PhoneArt.Button(content, label, 90, PhoneLayout.ActionY, 540, PhoneLayout.ActionHeight, () =>
        {
            if (!automatic && selectedWorkers.Count == 0)
            {
                Navigate(Page.ChooseEmployees);
                return;
            }
            // Sends the chosen ids and the total shown on screen.
            Do(() => automatic
                ? GameService.Pay()
                : GameService.PaySelected(selectedWorkers.Select(w => w.Id).ToHashSet(), selectedDue));
        }, PhoneArt.Lime, 27, GameService.Host && (automatic ? unpaid > 0 : true), "pill");
    }

    /// <summary>
    /// Lists workers from all sites, or from the filtered site, four per page, with each worker
    /// paired with its site name. Select Unpaid adds only the visible unpaid workers, while Clear
    /// empties the whole selection across sites. Paid workers are disabled and never shown as
    /// chosen. The review total counts chosen workers from every site, not only the filtered one.
    /// </summary>
    void WageEmployees()
    {
        PhoneArt.Text(content, L.T("wages.choose"), 60, 115, 600, 70, 42, null, true);
        var selectedProperty = sites.FirstOrDefault(s => s.Id == wageProperty);
        PhoneArt.Button(content, L.T("wages.filter", selectedProperty?.Name ?? L.T("properties.all")), 100, 198, 520, 56,
            () => Pick(Page.ChooseWageProperty), null, 24, true, "pill");
        var visibleSites = sites.Where(s => wageProperty == "" || s.Id == wageProperty);
        var roster = visibleSites
            .SelectMany(s => s.Workers.Select(w => (Worker: w, Site: s.Name)))
            .ToList();
        PhoneArt.Button(content, L.T("wages.select.unpaid"), 60, 270, 285, 48, () =>
        {
            foreach (var entry in roster.Where(e => !e.Worker.Paid))
                wageWorkers.Add(entry.Worker.Id);
            dirty = true;
        }, null, 22, GameService.Host && roster.Any(e => !e.Worker.Paid), "pill");
        PhoneArt.Button(content, L.T("wages.clear"), 375, 270, 285, 48, () =>
        {
            wageWorkers.Clear();
            dirty = true;
        }, null, 22, GameService.Host && wageWorkers.Count > 0, "pill");
        // Keeps the page in range when the roster shrinks: 9 entries allow pages 0 to 2, and an
        // empty roster allows only page 0.
        wageWorkerPage = Math.Clamp(wageWorkerPage, 0, Math.Max(0, (roster.Count - 1) / 4));
        var pageEntries = roster.Skip(wageWorkerPage * 4).Take(4).ToList();
        for (var index = 0; index < pageEntries.Count; index++)
        {
            var (worker, siteName) = pageEntries[index];
            var node = PhoneLayout.WageWorkers[index];
            bool chosen = !worker.Paid && wageWorkers.Contains(worker.Id);
            // One toggle is shared by the face and the row, so tapping either adds or removes the
            // worker.
            Action toggle = () =>
            {
                if (!wageWorkers.Add(worker.Id)) wageWorkers.Remove(worker.Id);
                dirty = true;
            };
            var face = PhoneArt.Button(content, "", node.X - node.Diameter / 2, node.Y - node.Diameter / 2,
                    node.Diameter, node.Diameter, toggle, Color.white, 24,
                GameService.Host && !worker.Paid, chosen ? "orb-lime" : "orb-mint");
            PhoneArt.WorkerFace(face.transform, WorkerPortrait(worker), Initials(worker.Name), 20, 20, node.Diameter - 40, face);
            if (chosen) PhoneArt.Text(face.transform, "✓", 88, 0, 32, 32, 27, PhoneArt.Lime, true);
            var row = PhoneArt.Button(content, "", 212, node.Y - 54, 458, 110, toggle, Color.white, 24,
                GameService.Host && !worker.Paid, chosen ? "pill-active" : "pill");
            PhoneArt.Text(row.transform, worker.Name, 20, 7, 418, 38, 31, null, true);
            PhoneArt.Text(row.transform, L.Role(worker.Role) + " · " + siteName, 20, 45, 418, 28, 21, PhoneArt.Muted, false);
            PhoneArt.Text(row.transform, worker.Paid ? L.T("wages.paid.today") : L.T("picker.due", GameService.Cash(worker.Wage)), 20, 73, 418, 30, 25,
                worker.Paid ? PhoneArt.Muted : PhoneArt.Peach, true);
        }
        if (roster.Count == 0)
            PhoneArt.Text(content, L.T("wages.empty"), 100, 445, 520, 100, 28, PhoneArt.Muted);
        int pages = Math.Max(1, (roster.Count + 3) / 4);
        int value = wageWorkerPage;
        if (pages > 1)
        {
            PhoneArt.Button(content, "‹", 230, 855, 58, 39, () => { wageWorkerPage = (value + pages - 1) % pages; dirty = true; }, null, 26, true, "pill");
            PhoneArt.Text(content, $"{value + 1} / {pages}", 300, 855, 120, 39, 19, PhoneArt.Muted);
            PhoneArt.Button(content, "›", 432, 855, 58, 39, () => { wageWorkerPage = (value + 1) % pages; dirty = true; }, null, 26, true, "pill");
        }
        var selectedWorkers = sites.SelectMany(s => s.Workers)
            .Where(w => !w.Paid && wageWorkers.Contains(w.Id))
            .ToList();
        // Review returns to the Wages page, which then shows the chosen workers as payable.
        PhoneArt.Button(content, L.T("wages.review", selectedWorkers.Count,
                GameService.Cash(selectedWorkers.Sum(w => w.Wage))), 90, PhoneLayout.ActionY, 540, PhoneLayout.ActionHeight, () => Navigate(Page.Wages),
            PhoneArt.Lime, 27, GameService.Host && selectedWorkers.Count > 0, "pill");
    }

    /// <summary>
    /// Static artwork with two host-only switches. Each switch flips and saves its setting.
    /// Overnight and Housing are part of the digest, so the page redraws after the next Poll.
    /// </summary>
    void Rules()
    {
        PhoneArt.Image(content, "night-arc", 60, 120, 600, 350, Color.white);
        PhoneArt.Image(content, "orb-mint", 304, 106, 112, 112);
        PhoneArt.Image(content, "clock", 330, 132, 60, 60, PhoneArt.Mint);
        PhoneArt.Text(content, L.T("rules.past4"), 267, 211, 185, 35, 25, PhoneArt.White, true);
        PhoneArt.Image(content, "orb-mint", 55, 355, 110, 110);
        PhoneArt.Image(content, "moon", 82, 380, 56, 56, PhoneArt.Mint);
        PhoneArt.Image(content, "orb-peach", 555, 355, 110, 110);
        PhoneArt.Image(content, "sun", 582, 380, 56, 56, PhoneArt.Peach);
        PhoneArt.Text(content, L.T("rules.night"), 32, 466, 155, 40, 25, PhoneArt.Mint, true);
        PhoneArt.Text(content, L.T("rules.wake"), 532, 466, 155, 40, 25, PhoneArt.Peach, true);
        PhoneArt.Text(content, "24/7", 247, 278, 226, 66, 54, PhoneArt.Lime, true);
        PhoneArt.Text(content, L.T("rules.operation"), 220, 333, 280, 50, 37, PhoneArt.White, true);
        RuleSwitch(360, 405, Settings.Overnight.Value, () => { Settings.Overnight.Value = !Settings.Overnight.Value; Settings.Save(); }, 140);
        PhoneArt.Text(content, L.T("rules.active"), 200, 481, 320, 72, 25, PhoneArt.Muted, true);

        PhoneArt.Image(content, "pill", 85, 590, 550, 235, Color.white);
        PhoneArt.Image(content, "bed", 125, 660, 65, 65, PhoneArt.Mint);
        PhoneArt.Image(content, "locker", 530, 660, 65, 65, PhoneArt.Mint);
        PhoneArt.Text(content, L.T("rules.housing"), 185, 614, 350, 66, 29, PhoneArt.White, true);
        RuleSwitch(360, 710, Settings.Housing.Value, () => { Settings.Housing.Value = !Settings.Housing.Value; Settings.Save(); }, 140);
        PhoneArt.Image(content, "pill", 50, 875, 620, 78, Color.white);
        PhoneArt.Text(content, L.T("rules.morning"), 64, 883, 592, 62, 22, PhoneArt.Mint);
    }

    /// <summary>
    /// With the default width of 140, the 38-wide knob sits at x 7 when off and at 95 when on,
    /// leaving a 7-unit margin at either end.
    /// </summary>
    void RuleSwitch(float cx, float y, bool on, Action action, float width = 140)
    {
        // Indent the knob within the pill rather than protruding outside it.
        var track = PhoneArt.Button(content, "", cx - width / 2, y, width, 52, action, on ? PhoneArt.Lime : Color.white, 24,
            GameService.Host, "pill");
        PhoneArt.Image(track.transform, "disc", on ? width - 45 : 7, 7, 38, 38, on ? PhoneArt.White : PhoneArt.Muted);
    }

    /// <summary>
    /// Serves the source, destination and wage-property picker pages. The destination list leaves
    /// out the source site. Sites are placed in a zigzag: x 210, 500, 210 and y 355, 545, 735. The
    /// wage picker sets the filter and goes to the employee chooser. The other pickers set the
    /// source or destination and go back to returnPage.
    /// </summary>
    void Picker()
    {
        bool wages = page == Page.ChooseWageProperty;
        PhoneArt.Text(content, page == Page.ChooseDestination ? L.T("destination.choose") : L.T("picker.property"), 60, 135, 600, 70, 34, null, true);
        var entries = sites.Where(s => page != Page.ChooseDestination || s.Id != selected).ToList();
        var visible = entries.Skip(propertyPage * 3).Take(3).ToList();
        for (var index = 0; index < visible.Count; index++)
        {
            var site = visible[index];
            // The conditional applies first, so for the non-wage pickers both the source and the
            // current destination are highlighted.
            bool current = wages ? wageProperty == site.Id : site.Id == selected ||
                (page == Page.ChooseDestination && site.Id == destination);
            PhoneArt.Node(content, index == 1 ? 500 : 210, 355 + index * 190, 220, SiteIcon(site), site.Name,
                site.Workers.Count + "/" + site.Capacity, wages ? L.T("picker.due", GameService.Cash(site.Due)) : "", current, () =>
                {
                    if (wages)
                    {
                        wageProperty = site.Id;
                        wageWorkerPage = 0;
                        Navigate(Page.ChooseEmployees);
                        return;
                    }
                    if (page == Page.ChooseDestination) destination = site.Id;
                    else { selected = site.Id; movers.Clear(); workerPage = 0; }
                    Navigate(returnPage);
                });
        }
        // On picker pages, PropertyPage only changes the page index; selecting sites while paging
        // happens only on Network.
        Paging(entries.Count, 3, ref propertyPage, 850);
        if (wages)
            PhoneArt.Button(content, L.T("properties.all"), 180, 215, 360, 44, () =>
            {
                wageProperty = "";
                wageWorkerPage = 0;
                Navigate(Page.ChooseEmployees);
            }, null, 21, true, "pill");
        PhoneArt.Button(content, wages ? L.T("done") : L.T("back"), 180, PhoneLayout.PickerActionY, 360, PhoneLayout.PickerActionHeight, () => Navigate(returnPage), PhoneArt.Lime, 24, true, "pill");
    }

    /// <summary>
    /// Page count is ceil(count / size) with a minimum of 1; for example, 7 sites at 3 per page
    /// give 3 pages. When workers is true the arrows change workerPage directly. Otherwise they go
    /// through PropertyPage, which can also change the selected site on Network. Arrows wrap from
    /// the last page to the first and back.
    /// </summary>
    void Paging(int count, int size, ref int current, float y, bool workers = false)
    {
        var pages = Math.Max(1, (count + size - 1) / size);
        // A page that no longer exists was drawn empty above, so the view is drawn again on the
        // clamped page.
        var clamped = Math.Clamp(current, 0, pages - 1);
        if (current != clamped) dirty = true;
        current = clamped;
        if (pages <= 1) return;
        var value = current;
        PhoneArt.Button(content, "‹", 230, y, 58, 39, () => { if (workers) workerPage = (value + pages - 1) % pages; else PropertyPage((value + pages - 1) % pages, size); dirty = true; }, null, 26, true, "pill");
        PhoneArt.Text(content, $"{current + 1} / {pages}", 300, y, 120, 39, 19, PhoneArt.Muted);
        PhoneArt.Button(content, "›", 432, y, 58, 39, () => { if (workers) workerPage = (value + 1) % pages; else PropertyPage((value + 1) % pages, size); dirty = true; }, null, 26, true, "pill");
    }

    /// <summary>
    /// Draws four tab buttons, each spanning the full bar and using its own "nav" sprite, with the
    /// active variant for the current tab. The Wages tab stays highlighted on the employee chooser
    /// and the wage-property picker.
    /// </summary>
    void Navigation()
    {
        string[] labels = [L.T("nav.hire"), L.T("nav.move"), L.T("wages"), L.T("nav.rules")];
        string[] icons = ["person", "move", "bank", "rules"];
        Page[] pages = [Page.Hire, Page.Move, Page.Wages, Page.Rules];
        for (var index = 0; index < 4; index++)
        {
            var target = pages[index];
            bool active = page == target || (target == Page.Wages && page is Page.ChooseEmployees or Page.ChooseWageProperty);
            var node = PhoneLayout.Navigation[index];
            var item = PhoneArt.Button(content, "", 0, PhoneLayout.NavigationY, PhoneLayout.Width, PhoneLayout.NavigationHeight,
                () => Navigate(target), Color.white, 24, true, "nav" + index + (active ? "-active" : ""));
            PhoneArt.Image(item.transform, icons[index], node.X - 25, node.Y - PhoneLayout.NavigationY - 51, 50, 50, active ? PhoneArt.Lime : PhoneArt.Mint);
            PhoneArt.Text(item.transform, labels[index], node.X - 76, node.Y - PhoneLayout.NavigationY + 1, 152, 42, 28, active ? PhoneArt.Lime : PhoneArt.White, true);
        }
        PhoneArt.Image(content, "orb-lime", 340, 1154, 40, 40, Color.white);
    }

    /// <summary>
    /// Removes cached mugshots for workers who are gone, then tries to load one for each worker
    /// without a portrait. A worker whose native NPC is missing, has no data, or throws an interop
    /// exception is skipped and tried again on the next Poll.
    /// </summary>
    void RefreshPortraits()
    {
        var workers = sites.SelectMany(s => s.Workers).ToList();
        var ids = workers.Select(w => w.Id).ToHashSet();
        foreach (var id in workerPortraits.Keys.Where(id => !ids.Contains(id)).ToArray())
            workerPortraits.Remove(id);
        foreach (var worker in workers)
        {
            if (WorkerPortrait(worker)) continue;
            try
            {
                var npc = worker.Native;
                if (!npc || !npc.HasNPCData) continue;
                var mugshot = npc.MugshotSprite;
                if (mugshot) workerPortraits[worker.Id] = mugshot;
            }
            catch (Il2CppInterop.Runtime.Il2CppException) { }
        }
    }

    /// <summary>
    /// Returns null for an uncached id or a sprite Unity has since destroyed.
    /// </summary>
    Sprite WorkerPortrait(Worker worker) =>
        workerPortraits.TryGetValue(worker.Id, out var sprite) && sprite ? sprite : null;

    /// <summary>
    /// Uses the first letters of up to two words: "ana de souza" gives "AD", and a blank name gives
    /// "".
    /// </summary>
    static string Initials(string name) => string.Join("", name.Split(' ', StringSplitOptions.RemoveEmptyEntries)
        .Take(2).Select(s => s[0])).ToUpperInvariant();

    /// <summary>
    /// Reads the key from both the legacy Input manager and the Input System, because either may be
    /// unavailable and throw. The key is mapped to an Input System key by name; a name that does
    /// not parse counts as not pressed there. KeyCode.None still polls the latch, with code 0 and
    /// no press.
    /// </summary>
    static bool Pressed(KeyCode code, KeyPressLatch latch)
    {
        bool legacy = false, system = false;
        if (code == KeyCode.None) return latch.Poll(0, false, false);
        try { legacy = Input.GetKey(code); }
        catch (InvalidOperationException) { }
        catch (Il2CppInterop.Runtime.Il2CppException) { }
        try
        {
            var keyboard = UnityEngine.InputSystem.Keyboard.current;
            system = keyboard != null && Enum.TryParse(code.ToString(), true,
                    out UnityEngine.InputSystem.Key key) &&
                keyboard[key].isPressed;
        }
        catch (InvalidOperationException) { }
        catch (Il2CppInterop.Runtime.Il2CppException) { }
        return latch.Poll((int)code, legacy, system);
    }

    /// <summary>
    /// PhoneBackNavigation decides whether this exit belongs to the app. If it does, the action is
    /// marked used and the app closes.
    /// </summary>
    void HandleExit(ExitAction action)
    {
        if (action == null || !PhoneBackNavigation.ReturnHome(open, phone && phone.IsOpen,
                Phone.ActiveApp == root,
                action.Type == ExitType.Escape,
                action.Used, GameService.Ready, Sleeping))
            return;
        action.Used = true;
        Close();
    }

    /// <summary>
    /// The same sleep check that Open uses to refuse opening.
    /// </summary>
    static bool Sleeping => NetworkSingleton<Il2CppScheduleOne.GameTime.SleepController>.InstanceExists &&
        NetworkSingleton<Il2CppScheduleOne.GameTime.SleepController>.Instance.IsSleepInProgress;

    /// <summary>
    /// Removes the exit listener first, then closes so the phone gets its home screen back. It then
    /// unhooks the phone events, removes the icon from the home list and destroys both objects.
    /// Clearing Instance last lets TryCreate build a fresh view.
    /// </summary>
    public void Dispose()
    {
        GameInput.DeregisterExitListener(exitAction);
        Close();
        if (phone)
        {
            phone.closeApps -= closeAction;
            phone.onPhoneClosed -= closeAction;
            phone.onPhoneOpened -= openedAction;
        }
        if (home && iconButton) home.appIcons.Remove(iconButton);
        if (icon) UnityEngine.Object.Destroy(icon);
        if (root) UnityEngine.Object.Destroy(root);
        workerPortraits.Clear();
        PhoneArt.ReleaseDecoration();
        Instance = null;
    }
}
