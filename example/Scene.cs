// The start's scene: what the (absent) Unity scene holds — objects, components, field values,
// persistent listeners, which panels start shown — built in code. Layout: every RectTransform is
// anchored and pivoted at its parent's top-left, placed (x, y) pixels right/down, w x h in size.
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class Scene
{
    // The server's HTTP paths, in one table.
    public static readonly Dictionary<string, string> Paths = new()
    {
        ["login"] = "/login", ["checkData"] = "/check-data", ["mail"] = "/mail", ["register"] = "/register",
        ["userExists"] = "/user-exists", ["updatePassword"] = "/update-password", ["image"] = "/image",
        ["uploadAvatar"] = "/upload-avatar", ["uploadBanner"] = "/upload-banner", ["friends"] = "/friends",
        ["groups"] = "/groups", ["messages"] = "/messages", ["send"] = "/send", ["delete"] = "/delete",
        ["search"] = "/search", ["addFriend"] = "/add-friend", ["requests"] = "/requests",
        ["cancelRequest"] = "/cancel-request", ["applyFriend"] = "/apply-friend", ["members"] = "/members",
        ["createGroup"] = "/create-group",
    };

    /// <summary>
    /// Builds the whole UI and the system objects the game scripts expect, one object and field at
    /// a time, then wakes them. Build stores the server base and shared sprites, builds the
    /// prefabs, creates the canvas and system objects inactive, and fills each panel with
    /// components whose fields point at one another and whose events carry persistent listeners or
    /// SetActive toggles. It then activates everything and adds Main last. The colour constants are
    /// 0xRRGGBB values turned into colours by Col. The helpers at the end encode the placement and
    /// child-order rules every builder relies on.
    /// </summary>
    const int Dark = 0x1e1f22, Side = 0x2b2d31, Back = 0x313338, Accent = 0x5865f2, Grey = 0x4e5058,
        Red = 0xda373c, Green = 0x23a55a, White = 0xffffff;
    /// <summary>
    /// Set once by Build without a trailing slash; U appends paths that keep their leading slash.
    /// </summary>
    static string _server;
    /// <summary>
    /// Read by Img, Btn, Who and Spinner, so Build must assign them before any of those run,
    /// including inside BuildPrefabs.
    /// </summary>
    static Sprite _circle, _sliced;

    /// <summary>
    /// A key missing from Paths throws KeyNotFoundException.
    /// </summary>
    static string U(string key) => _server + Paths[key];

    public static Main Build(string serverUrl, string socketUrl)
    {
        // Trimming keeps a base that ends in "/" from producing a double slash before "/login".
        _server = serverUrl.TrimEnd('/');
        _circle = GameResources.Circle;
        _sliced = GameResources._9Sliced;
        // Prefabs come first: Emojis later instantiates them, and their builders already use U and
        // the two sprites.
        BuildPrefabs();

        // Built inactive and woken at the end, as a loaded scene is: fields are set before OnEnable.
        // The canvas's centre is the world origin (as under a camera-space canvas): ProfileImageEditor
        // centres the picture on its square by moving it to world zero.
        var cv = O("Canvas", null, 0, 0, 1920, 1080, false);
        // Scale factor 1 keeps the pixel sizes given to the builders equal to canvas units.
        A<Canvas>(cv).scaleFactor = 1;
        R(cv).anchoredPosition = Vector2.zero;
        A<CanvasLink>(cv);
        var sys = new GameObject("Systems");
        var wcGo = new GameObject("WebConnection");
        var voice = new GameObject("Voice");
        sys.SetActive(false);
        wcGo.SetActive(false);
        voice.SetActive(false);

        A<ClientInfo>(sys);
        A<DownloaderImage>(sys).URL = U("image");
        // The dispatcher is kept so Main can be handed it at the end.
        var dispatcher = A<UnityMainThreadDispatcher>(sys);
        // Outside the chat panel: its Update resets the chosen chat while the panel is hidden.
        var sender = A<MessageSender>(sys);
        sender.URLSender = U("send");
        A<FpsLimiter>(sys);
        A<CursorHandler>(sys);
        A<TrayNotifications>(sys);
        A<ClipboardImage>(sys);
        A<GetTextMeshProCharacterCodes>(sys).fontAsset = EmojiFont();
        var defaults = A<DefaultState>(sys);
        var uploader = A<ImageUploader>(sys);
        var wc = A<WebConnection>(wcGo);
        // The socket URL goes into a private field by reflection; if the name "_url" did not match
        // a field, GetField would return null and SetValue would throw.
        typeof(WebConnection).GetField("_url", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(wc, socketUrl);
        A<AudioSource>(wcGo);
        A<AudioTransmitter>(wcGo)._receivedPlay = true;
        // 16000 samples, one channel, at 16000 Hz: one second of mono audio.
        A<AudioSource>(voice).clip = AudioClip.Create("Voice", 16000, 1, 16000, false); // the track WebRTCClient starts
        A<WebRTCClient>(voice);

        // The canvas's panels, in drawing order (later ones cover earlier ones).
        var side = Img("Sidebar", cv, 0, 0, 300, 1080, Side).gameObject;
        // Friends, Groups and Chat share one rectangle right of the 300-wide sidebar; only Friends
        // starts visible, and the tab buttons switch between them.
        var friends = Img("Friends", cv, 300, 0, 1620, 1080, Back).gameObject;
        var groups = Img("Groups", cv, 300, 0, 1620, 1080, Back, 1, false).gameObject;
        var chat = Img("Chat", cv, 300, 0, 1620, 1080, Back, 1, false).gameObject;
        var hint = Img("HintAction", cv, 0, 0, 200, 40, Side, 1, false).gameObject;
        var menu = Img("AnotherAction", cv, 0, 0, 220, 200, 0x111214, 1, false).gameObject;
        // CreateGroup and Viewer are active full-screen containers; what they show lives in
        // children that start hidden.
        var create = O("CreateGroup", cv, 0, 0, 1920, 1080);
        var viewer = O("Viewer", cv, 0, 0, 1920, 1080);
        var settings = Img("Settings", cv, 0, 0, 1920, 1080, 0, 0.6f, false).gameObject;
        var avatarEd = Img("AvatarEditor", cv, 0, 0, 1920, 1080, 0, 0.8f, false).gameObject;
        var bannerEd = Img("BannerEditor", cv, 0, 0, 1920, 1080, 0, 0.8f, false).gameObject;
        // Login comes after every other panel, so it covers them, and it starts shown; Register
        // and ForgotPassword come later still and start hidden.
        var login = Img("Login", cv, 0, 0, 1920, 1080, Back).gameObject;
        var reg = Img("Register", cv, 0, 0, 1920, 1080, Back, 1, false).gameObject;
        var forgot = Img("ForgotPassword", cv, 0, 0, 1920, 1080, Back, 1, false).gameObject;

        // Left: friends/groups tabs, conversation search and lists, own profile.
        var list = A<ListOfConversations>(side);
        list.URLFriends = U("friends");
        list.URLGroups = U("groups");
        list.Friends = Btn("FriendsButton", side, 10, 10, 135, 40, "Друзья");
        list.Groups = Btn("GroupsButton", side, 155, 10, 135, 40, "Группы");
        var sf = A<SearchFriend>(side);
        sf.Username = Inp("Search", side, 10, 60, 280, 36, "Найти беседу");
        sf.FriendNotFound = Txt("FriendNotFound", side, 10, 110, 280, 30, "Друг не найден", false).gameObject;
        L(sf.Username.onValueChanged, sf, "Search");
        L(list.Friends.onClick, sf, "ShowAll");
        // With cw 300 and ch 60, the list's content becomes a one-column grid of 300×60 cells.
        var friendList = Scroll("FriendList", side, 0, 110, 300, 830, 300, 60);
        var groupList = Scroll("GroupList", side, 0, 110, 300, 830, 300, 60, false);
        // Friend search and the conversation list work on the same content.
        sf.Content = list.ContentFriend = friendList.content;
        list.ContentGroup = groupList.content;
        // Each tab shows its own list, hides the other, shows only its matching centre panel and
        // always hides Chat. Pressing Groups: GroupList on, FriendList off, Friends off, Groups
        // on, Chat off.
        foreach (var (b, on, off, show) in new[] { (list.Friends, friendList, groupList, friends), (list.Groups, groupList, friendList, groups) })
        {
            Show(b.onClick, on.gameObject, true);
            Show(b.onClick, off.gameObject, false);
            Show(b.onClick, friends, show == friends);
            Show(b.onClick, groups, show == groups);
            Show(b.onClick, chat, false);
        }

        var prof = Img("Profile", side, 0, 960, 300, 120, 0x232428).gameObject;
        var pv = A<ProfileView>(prof);
        (pv.Photo, pv.Status, pv.Username) = Who(prof, 80, 100);
        // Blank 8×8 placeholder sprites from Spr, named so the profile can swap between them.
        pv.MicrophoneOn = Spr("MicrophoneOn");
        pv.MicrophoneOff = Spr("MicrophoneOff");
        pv.HeadsetOn = Spr("HeadsetOn");
        pv.HeadsetOff = Spr("HeadsetOff");
        // With a null label there is no Text child, so the button's own Image carries the icon set
        // on the next lines.
        var mic = Btn("Microphone", prof, 176, 22, 36, 36, null, Side);
        var headset = Btn("Headset", prof, 216, 22, 36, 36, null, Side);
        (pv.Microphone = I(mic)).sprite = pv.MicrophoneOn;
        (pv.Headset = I(headset)).sprite = pv.HeadsetOn;
        L(mic.onClick, pv, "MicrophoneTurn");
        L(headset.onClick, pv, "HeadsetTurn");
        var gear = Btn("SettingsButton", prof, 256, 22, 36, 36, null, Side);
        // A y of -44 places the tip 44 px above the gear. At x -40 its 116-px width is centred on
        // the 36-px gear, since -40 + 58 = 18.
        var tip = Img("Hint", gear.gameObject, -40, -44, 116, 36, 0x111214, 0.9f, false);
        Txt("Text", tip.gameObject, 8, 4, 100, 28, "Настройки");
        var dh = A<DisplayHintAsIcon>(gear.gameObject);
        // A 24-px icon at (6, 6) is centred in the 36-px gear.
        dh.Icon = A<SVGImage>(O("Icon", gear.gameObject, 6, 6, 24, 24));
        dh.Panel = tip;
        Show(gear.onClick, settings, true);
        // Right click on the profile: a small menu (children of the sidebar, which sits at the canvas's corner).
        var pm = A<PopupMenu>(prof);
        // The menu content is a hidden child of the sidebar.
        pm.Content = R(Img("ProfileMenu", side, 0, 0, 200, 100, 0x111214, 1, false).gameObject);
        Show(Btn("Settings", pm.Content.gameObject, 0, 0, 200, 50, "Настройки", 0x111214).onClick, settings, true);
        // This entry gets its logout listeners later, together with the settings window's Logout
        // button.
        var logoutMenu = Btn("Logout", pm.Content.gameObject, 0, 50, 200, 50, "Выйти", 0x111214);

        // Centre: friends home (tabs, requests, user search).
        var fv = A<FriendsView>(friends);
        var srf = A<ShowRequestFriend>(friends);
        srf.URL = U("requests");
        var head = O("Header", friends, 0, 0, 1620, 60);
        Txt("Title", head, 20, 15, 120, 30, "Друзья");
        var requests = O("Requests", friends, 0, 60, 1620, 1020);
        // Requests and Search share one area; Search starts hidden.
        var search = O("Search", friends, 0, 60, 1620, 1020, false);
        var tOnline = Tab("Online", head, 150, 100, "В сети");
        var tAll = Tab("All", head, 260, 100, "Все");
        var tPending = Tab("Pending", head, 370, 120, "Ожидание");
        var tAdd = Tab("AddFriend", head, 500, 200, "Добавить в друзья");
        L(tOnline.onClick, list, "ShowOnline");
        L(tAll.onClick, list, "ShowAll");
        L(tPending.onClick, srf, "OnShow");
        // Pending shows the requests area, AddFriend shows the search area, and Online and All
        // hide both.
        foreach (var (b, r, s) in new[] { (tOnline, false, false), (tAll, false, false), (tPending, true, false), (tAdd, false, true) })
        {
            Show(b.onClick, requests, r);
            Show(b.onClick, search, s);
        }
        // Cells of 1000×70 match the 1000×70 friend-request and add-friend prefabs.
        fv.ScrollRect = Scroll("Scroll", requests, 20, 20, 1000, 900, 1000, 70);
        fv.NotRequest = Txt("NoRequests", requests, 20, 20, 1000, 40, "Заявок в друзья нет", false).gameObject;
        var su = A<SearchUsers>(search);
        su.URL = U("search");
        Txt("Title", search, 20, 10, 600, 30, "Добавить в друзья");
        su.Username = Inp("Input", search, 20, 50, 800, 44, "Введите имя пользователя");
        L(su.Username.onValueChanged, su, "OnSearchDelay");
        L(Btn("SearchButton", search, 830, 50, 170, 44, "Найти").onClick, su, "OnSearch");
        su.UserNotFound = Txt("UserNotFound", search, 20, 110, 800, 30, "", false);
        // Search results use a bare grid, with no scroll view.
        su.Content = Grid(O("Results", search, 20, 150, 1000, 800), 1000, 70);
        su.PointMessageBox = O("PointMessageBox", search, 900, 110, 0, 0).transform;
        // A position marker on the Friends panel, handed to WebConnection.
        wc.PointApplyFriend = O("PointApplyFriend", friends, 1300, 40, 0, 0).transform;

        // Centre: groups home.
        Txt("Title", groups, 20, 15, 300, 30, "Группы");
        Txt("Hint", groups, 20, 60, 800, 30, "Соберите друзей в группу");
        var createInGroups = Btn("CreateGroupButton", groups, 20, 100, 240, 44, "Создать группу");

        // Centre: the open chat — header, messages, input, emoji picker, friend profile or group members.
        var cvw = A<ChatView>(chat);
        cvw.URLGetMessage = U("messages");
        cvw.Limit = 15;
        var hide = A<HideUIElementsByChatType>(chat);
        var members = A<ShowMembersGroup>(chat);
        members.URL = U("members");
        // The header is 1300 wide, the width of the message area; the right-hand profile starts at
        // x 1320.
        var header = O("Header", chat, 0, 0, 1300, 60);
        var hu = A<UserInfo>(header);
        (hu.Photo, hu.Status, hu.Username) = Who(header, 60, 600);
        var addToGroup = Btn("CreateGroupButton", header, 1240, 10, 40, 40, "+", Side);
        // No cell size means no grid on the message content; custom selects CustomScrollRect.
        var msr = Scroll("Messages", chat, 0, 60, 1300, 800, 0, 0, true, true);
        cvw.Content = msr.content;
        var move = A<MoveItChatView>(msr.gameObject);
        move.Content = msr.content;
        move.ScrollRect = msr;
        // 12 px wide at x 1288, so the bar ends at the view's right edge of 1300.
        move.Scrollbar = A<Scrollbar>(Img("Scrollbar", msr.gameObject, 1288, 0, 12, 800, Dark).gameObject);
        var down = Btn("ScrollDown", msr.gameObject, 1220, 720, 50, 50, "↓");
        move.Button = down.transform;
        (move.Image = I(down)).color = Col(Accent, 0);
        L(msr.onValueChanged, move, "OnValueChanged");
        // Every scroll change calls both OnValueChanged and OnShow on the same component.
        L(msr.onValueChanged, move, "OnShow");
        L(down.onClick, move, "OnDown");
        // One MoveItChatView is shared by the chat view and the sender.
        cvw.MoveItDown = sender.MoveItDown = move;
        cvw.Loading = Spinner("Loading", chat, 650, 430).gameObject;

        // The input area starts at y 860, just below the 60-high header and 800-high message view.
        var inp = O("Input", chat, 0, 860, 1300, 220);
        var iv = A<InputView>(inp);
        var att = Img("AttachedImages", inp, 20, 0, 1260, 150, Side, 1, false).gameObject;
        var lic = A<ListImageInChat>(att);
        lic.RectTransform = R(att);
        lic.Content = R(O("Content", att, 10, 0, 1240, 180));
        cvw.ListImageInChat = lic;
        var ans = Btn("AnswerPanel", inp, 20, 110, 1260, 40, "", Side, false);
        iv.answerInputView = new AnswerInputView
        {
            Panel = ans.gameObject, Button = ans, Title = Lbl(ans), ExitButton = Btn("Exit", ans.gameObject, 1225, 5, 30, 30, "✕", Grey)
        };
        var bar = iv.InputFieldBackground = Img("Background", inp, 20, 150, 1260, 56, 0x383a40);
        L(Btn("AttachButton", bar.gameObject, 10, 8, 40, 40, "+", Grey).onClick, cvw, "AttachedFile");
        sender.InputField = Inp("MessageInput", bar.gameObject, 60, 6, 1080, 44, "Написать сообщение");
        // The placeholder is reached by index: Inp puts Text Area as child 0 and Placeholder as
        // its child 1. Changing Inp's child order breaks this line.
        sender.Placeholder = sender.InputField.transform.GetChild(0).GetChild(1).GetComponent<TMP_Text>();
        sender.ChatView = cvw;
        var emojiBtn = Btn("EmojiButton", bar.gameObject, 1150, 8, 40, 40, "☺", Grey);
        L(Btn("SendButton", bar.gameObject, 1200, 8, 50, 40, "➤").onClick, sender, "OnSend");
        cvw.InputView = iv;

        var emo = Img("Emoji", chat, 900, 490, 400, 520, Side, 1, false).gameObject;
        var es = A<EmojySystem>(emo);
        es.TitlesCategory = new[] { "Смайлики", "Люди", "Природа", "Еда", "Занятия", "Путешествия", "Предметы", "Символы" };
        es.ScrollRect = Scroll("Scroll", emo, 0, 0, 400, 520);
        A<DisplayEmojyPanel>(emojiBtn.gameObject).EmojySystem = es;
        // Emojis reads ScrollRect and TitlesCategory, so both must be set first.
        Emojis(es);

        var pr = Img("Profile", chat, 1320, 0, 300, 1080, 0x232428).gameObject;
        var pu = A<UserInfo>(pr);
        pu.Banner = Img("Banner", pr, 0, 0, 300, 120, Accent);
        var card = O("Card", pr, 10, 80, 280, 100);
        (pu.Photo, pu.Status, pu.Username) = Who(card, 100, 160);
        // Order is chat header first, right-hand profile second.
        cvw.UserInfo = new[] { hu, pu };
        var mem = Img("Members", chat, 1320, 0, 300, 1080, Side, 1, false).gameObject;
        members.Title = Txt("Title", mem, 20, 20, 260, 30, "Участники");
        members.Content = Scroll("Scroll", mem, 10, 60, 280, 1000, 280, 50).content;
        // hu.Status's parent is the StatusBg ring made by Who, so the whole status dot hides in
        // group chats.
        hide.FriendsObjects = new[] { hu.Status.transform.parent.gameObject, addToGroup.gameObject, pr };
        hide.GroupObjects = new[] { mem };

        // Message hover bar and right-click menu (direct children of the canvas).
        var ha = A<HintAction>(hint);
        // The assignments inside the array also fill each named field; five 40-px buttons exactly
        // fill the 200-px bar.
        ha.Buttons = new[]
        {
            ha.Reaction = Btn("Reaction", hint, 0, 0, 40, 40, "☺", Side), ha.Answer = Btn("Answer", hint, 40, 0, 40, 40, "↩", Side),
            ha.Change = Btn("Change", hint, 80, 0, 40, 40, "✎", Side), ha.Send = Btn("Send", hint, 120, 0, 40, 40, "➦", Side),
            ha.Another = Btn("Another", hint, 160, 0, 40, 40, "…", Side)
        };
        var aa = A<AnotherAction>(menu);
        aa.DeleteURL = U("delete");
        aa.Answer = Btn("Answer", menu, 0, 0, 220, 40, "  Ответить", 0x111214);
        aa.Change = Btn("Change", menu, 0, 40, 220, 40, "  Изменить", 0x111214);
        aa.Send = Btn("Send", menu, 0, 80, 220, 40, "  Переслать", 0x111214);
        aa.Copy = Btn("Copy", menu, 0, 120, 220, 40, "  Копировать текст", 0x111214);
        var delItem = Btn("DeleteItem", menu, 0, 160, 220, 40, "  Удалить", 0x111214);
        // The warning sits just right of the 220-wide menu and starts hidden.
        var warn = aa.WarningAboutDeleteMessage = Img("Warning", menu, 230, 0, 300, 130, Back, 1, false).gameObject;
        Txt("Text", warn, 15, 15, 270, 30, "Удалить сообщение?");
        aa.Delete = Btn("Delete", warn, 15, 70, 130, 44, "Удалить", Red);
        Show(Btn("Cancel", warn, 155, 70, 130, 44, "Отмена", Grey).onClick, warn, false);
        // DeleteItem shows the warning; its Cancel button, wired above, hides it again.
        Show(delItem.onClick, warn, true);

        // Group creation: a dimmed backdrop and the picker placed at the pointer.
        var cg = A<CreateGroups>(create);
        cg.CreateGroupUrl = U("createGroup");
        var dim = Img("Panel", create, 0, 0, 1920, 1080, 0, 0.5f, false);
        cg.Panel = dim.rectTransform;
        // A click on the dimmed backdrop calls HideAll.
        L(A<Button>(dim.gameObject).onClick, cg, "HideAll");
        var box = Img("Content", create, 0, 0, 400, 520, Back, 1, false).gameObject;
        cg.Content = R(box);
        Txt("Title", box, 10, 10, 380, 30, "Выберите друзей");
        cg.ScrollRect = Scroll("Scroll", box, 10, 50, 380, 360, 380, 50);
        cg.Message = Txt("Hint", box, 10, 415, 380, 30, "Выберите минимум двух друзей", false).gameObject;
        cg.CreateGroup = Btn("CreateButton", box, 10, 455, 250, 50, "Создать группу");
        L(Btn("CancelButton", box, 270, 455, 120, 50, "Отмена", Grey).onClick, cg, "Hide");
        cg.PointSuccessCreated = O("PointSuccess", create, 960, 100, 0, 0).transform;
        cg.AddFriend = addToGroup;
        cg.CreateGroupInGroupView = createInGroups;

        // Photo viewer.
        var vm = A<ViewingMedia>(viewer);
        var vbg = vm.Background = Img("Background", viewer, 0, 0, 1920, 1080, 0, 0.9f, false).gameObject;
        // Offsets of (160, 90) centre a 1600×900 box in 1920×1080, since (1920 − 1600) / 2 = 160.
        vm.Content = R(O("Content", vbg, 160, 90, 1600, 900));
        vm.ContentMedia = R(O("Media", vm.Content.gameObject, 0, 0, 1600, 900));
        // Mid re-anchors the image to the centre, discarding Img's top-left placement.
        vm.Image = Mid(Img("Image", vm.ContentMedia.gameObject, 0, 0, 1600, 900, White));
        A<AspectRatioFitter>(vm.Image.gameObject);
        vm.Back = Btn("Back", vbg, 40, 490, 80, 100, "<", Side);
        vm.Forward = Btn("Forward", vbg, 1800, 490, 80, 100, ">", Side);
        vm.Close = Btn("Close", vbg, 1840, 20, 60, 60, "✕", Side);
        var save = A<SavePhoto>(viewer);
        save.Image = vm.Image;
        save.Button = Btn("Save", vbg, 1640, 20, 180, 60, "Сохранить", Side);

        // Settings: profile card (avatar, banner), account (name, hidden email), log out.
        A<ExitSetting>(settings);
        var win = Img("Window", settings, 460, 140, 1000, 800, Back).gameObject;
        Txt("Title", win, 40, 25, 600, 40, "Мой аккаунт");
        Show(Btn("Close", win, 920, 20, 60, 60, "✕", Grey).onClick, settings, false);
        var pc = Img("Card", win, 40, 80, 920, 300, Dark).gameObject;
        var cu = A<UserInfo>(pc);
        cu.Banner = Img("Banner", pc, 0, 0, 920, 140, Accent);
        cu.Photo = Img("Avatar", pc, 30, 90, 100, 100, White);
        cu.Photo.sprite = _circle;
        cu.Username = Txt("Username", pc, 150, 150, 400, 36, "");
        var chAvatar = Btn("ChangeAvatar", pc, 620, 160, 280, 44, "Изменить аватар");
        var chBanner = Btn("ChangeBanner", pc, 620, 220, 280, 44, "Изменить баннер");
        var acc = Img("Account", win, 40, 400, 920, 200, Dark).gameObject;
        var au = A<UserInfo>(acc);
        Txt("UsernameLabel", acc, 20, 15, 300, 24, "Имя пользователя");
        au.Username = Txt("Username", acc, 20, 40, 500, 30, "");
        Txt("EmailLabel", acc, 20, 95, 300, 24, "Электронная почта");
        au.Email = Txt("Email", acc, 20, 120, 300, 30, "");
        var he = A<HideEmailInSettings>(acc);
        he.Email = au.Email;
        he.NameTextButton = Lbl(he.TurnButton = Btn("ShowEmail", acc, 400, 115, 140, 40, "Показать", Grey));
        // Both logout buttons call Disconnect and then ResetState, in the order the listeners are
        // added.
        foreach (var b in new[] { Btn("Logout", win, 40, 720, 200, 50, "Выйти", Red), logoutMenu })
        {
            L(b.onClick, wc, "Disconnect");
            L(b.onClick, defaults, "ResetState");
        }
        // The avatar editor uses a square and the banner editor a wide frame; each opens from its
        // own button in the profile card.
        Editor(avatarEd, U("uploadAvatar"), false, uploader, chAvatar);
        Editor(bannerEd, U("uploadBanner"), true, uploader, chBanner);

        // Login, register, forgot password.
        var lu = A<LoginUser>(login);
        lu.URL = U("login");
        Txt("Title", login, 710, 160, 500, 40, "С возвращением!");
        lu.email = Inp("Email", login, 710, 230, 500, 50, "Электронная почта");
        lu.password = Inp("Password", login, 710, 300, 500, 50, "Пароль");
        // Tab moves email to password and back to email.
        Chain(lu.email, lu.password);
        var forgotLink = Link("ForgotLink", login, 710, 360, 300, 30, "Забыли пароль?");
        L(Btn("LoginButton", login, 710, 410, 500, 56, "Вход").onClick, lu, "Login");
        (lu.error = Txt("Error", login, 710, 480, 500, 60, "")).color = Col(Red);
        var regLink = Link("RegisterLink", login, 710, 550, 500, 30, "Зарегистрироваться");
        Show(regLink.onClick, reg, true);
        Show(regLink.onClick, login, false);
        // Spinner pivots at the centre, so (960, 700) is the spinner's middle.
        lu.Loading = Spinner("Loading", login, 960, 700);

        var ru = A<RegisterUser>(reg);
        ru.URLCheckedData = U("checkData");
        ru.URLMail = U("mail");
        ru.URLRegister = U("register");
        Txt("Title", reg, 710, 130, 500, 40, "Создать учётную запись");
        ru.email = Inp("Email", reg, 710, 200, 500, 50, "Электронная почта");
        ru.username = Inp("Username", reg, 710, 270, 500, 50, "Имя пользователя");
        ru.password = Inp("Password", reg, 710, 340, 500, 50, "Пароль");
        Chain(ru.email, ru.username, ru.password);
        L(Btn("ContinueButton", reg, 710, 420, 500, 56, "Продолжить").onClick, ru, "OnContinue");
        (ru.error = Txt("Error", reg, 710, 490, 500, 60, "")).color = Col(Red);
        var loginLink = Link("LoginLink", reg, 710, 560, 500, 30, "Уже есть учётная запись?");
        Show(loginLink.onClick, login, true);
        Show(loginLink.onClick, reg, false);
        // The code step starts hidden under the registration form.
        var vc = ru.verifyCodeView = Img("VerifyCode", reg, 710, 610, 500, 200, Side, 1, false).gameObject;
        Txt("Title", vc, 20, 15, 460, 30, "Введите код из письма");
        ru.code = Inp("Code", vc, 20, 60, 460, 50, "Код");
        L(Btn("ConfirmButton", vc, 20, 125, 460, 56, "Подтвердить").onClick, ru, "OnRegister");
        ru.Loading = Spinner("Loading", reg, 960, 880);

        var fp = A<ForgotPassword>(forgot);
        fp.URLVerificationExistUser = U("userExists");
        fp.URLMail = U("mail");
        fp.URLUpdatePassword = U("updatePassword");
        // The recovery flow reads the login form's email field.
        fp.Email = lu.email;
        fp.ForgotPasswordView = forgot;
        // Three steps share one spot; only Mail starts active.
        fp.Mail = Step(forgot, "Mail", "Восстановление пароля", "Электронная почта", "Отправить код", fp, "OnSendCode", true, out fp.InputEmail);
        fp.VerifyCodeView = Step(forgot, "VerifyCode", "Введите код из письма", "Код", "Проверить", fp, "OnVerifyCode", false, out fp.InputCode);
        fp.ResetPasswordView = Step(forgot, "ResetPassword", "Новый пароль", "Пароль", "Сохранить", fp, "OnApplyPassword", false, out fp.InputPassword);
        (fp.Error = Txt("Error", forgot, 710, 560, 500, 60, "")).color = Col(Red);
        Show(Btn("Close", forgot, 1170, 250, 40, 40, "✕", Grey).onClick, forgot, false);
        // The forgot link opens the panel at its first step each time: Mail on, the two later
        // steps off. Login stays active underneath, covered because ForgotPassword is drawn later.
        foreach (var (go, on) in new[] { (forgot, true), (fp.Mail, true), (fp.VerifyCodeView, false), (fp.ResetPasswordView, false) })
            Show(forgotLink.onClick, go, on);
        L(forgotLink.onClick, fp, "OnEnableView");

        // Fields are all set, so objects wake now in this order: canvas, systems, WebConnection,
        // voice.
        cv.SetActive(true);
        sys.SetActive(true);
        wcGo.SetActive(true);
        voice.SetActive(true);

        // Main last: its Start fills G and logs in again with saved credentials.
        var m = A<Main>(new GameObject("Main"));
        m.ChatView = cvw;
        m.WebConnection = wc;
        m.FriendsView = fv;
        m.HideUIElementsByChatType = hide;
        m.ShowMembersGroup = members;
        m.GroupView = groups;
        m.UnityMainThreadDispatcher = dispatcher;
        m.ShowRequestFriend = srf;
        m.ListOfConversations = list;
        // The profile card in the sidebar comes first, then the settings account block, then the
        // settings card.
        m.UsersInfo = new[] { pv, au, cu };
        m.anotherAction = aa;
        m.hintAction = ha;
        m.EmojySystem = es;
        m.LoginUser = lu;
        return m;
    }

    // The emoji picker's categories as EmojySystem.CreateEmojies lays them out, without its runtime listeners.
    static void Emojis(EmojySystem es)
    {
        var content = es.ScrollRect.content;
        float y = 0;
        for (int i = 0; i < es.TitlesCategory.Length; i++)
        {
            // A category copy for each title in the ScrollRect's content, in title order.
            var cat = Object.Instantiate(GameResources.Prefabs.CategoryEmojiView, content);
            cat.SetTitle(es.TitlesCategory[i]);
            // Sprite categories are numbered from 1, so title i uses "emoji_sprite" + (i + 1).
            var names = GetTextMeshProCharacterCodes.GetNames($"category/emoji_sprite{i + 1}");
            for (int j = 0; j < names.Count; j++)
            {
                var e = Object.Instantiate(GameResources.Prefabs.Emojy, cat.Content).GetComponent<EmojyView>();
                e.Code.text = "<sprite name=" + names[j] + ">";
                // Nine columns of 40 px: j = 10 lands in row 1, column 1, at (40, -40).
                e.GetComponent<RectTransform>().anchoredPosition = new Vector2(j % 9 * 40, -(j / 9) * 40);
            }
            // Rows round up: 10 names give (10 + 8) / 9 = 2 rows, 80 px; no names give 0.
            cat.Content.sizeDelta = new Vector2(cat.Content.sizeDelta.x, (names.Count + 8) / 9 * 40);
            var rt = cat.GetComponent<RectTransform>();
            var title = cat.Title.rectTransform;
            // Title at y 10 with height 30 gives content height + 10 + 30, the 40-px offset of
            // Content plus its height.
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, cat.Content.sizeDelta.y - title.anchoredPosition.y + title.sizeDelta.y);
            // Categories stack downward; y carries the total height so far.
            rt.anchoredPosition = new Vector2(0, -y);
            y += rt.sizeDelta.y;
        }
        // The scroll content becomes as tall as all the categories together.
        content.sizeDelta = new Vector2(content.sizeDelta.x, y);
    }

    static TMP_FontAsset EmojiFont()
    {
        // A font asset whose character table holds only these four code points, as bare
        // characters.
        var font = new TMP_FontAsset();
        foreach (uint u in new uint[] { 0x1F600, 0x1F602, 0x1F44D, 0x2764 })
            font.characterTable.Add(new TMP_Character { unicode = u });
        return font;
    }

    static void Editor(GameObject panel, string url, bool banner, ImageUploader up, Button open)
    {
        // A 600×600 box whose centre pivot, set next, puts its middle at (960, 540).
        var ed = Img("Editor", panel, 960, 540, 600, 600, Dark).gameObject;
        R(ed).pivot = new Vector2(0.5f, 0.5f);
        var pe = A<ProfileImageEditor>(ed);
        pe.Content = R(ed);
        pe.URLUpload = url;
        pe.isBanner = banner;
        pe.ImageUploader = up;
        pe.PanelEditor = panel;
        pe.Image = Mid(Img("Image", ed, 0, 0, 600, 600, White));
        // The banner frame is 560×224, a 5:2 shape; the avatar frame is 300×300.
        pe.Square = Mid(Img("Square", ed, 0, 0, banner ? 560 : 300, banner ? 224 : 300, White, 0.25f));
        L(open.onClick, pe, "OpenDialog");
        var save = Btn("Save", panel, 660, 860, 190, 50, "Сохранить");
        L(save.onClick, pe, "LoadToServer");
        var cancel = Btn("Cancel", panel, 1070, 860, 190, 50, "Отмена", Grey);
        // Save and Cancel both call ExitEditor and close the panel; Save's LoadToServer, added
        // earlier, runs before those. Reset leaves the panel open.
        foreach (var b in new[] { save, cancel })
        {
            L(b.onClick, pe, "ExitEditor");
            Show(b.onClick, panel, false);
        }
        L(Btn("Reset", panel, 865, 860, 190, 50, "Сбросить", Grey).onClick, pe, "ResetEditor");
    }

    static GameObject Step(GameObject p, string name, string title, string hint, string label, Object target, string method, bool active, out TMP_InputField input)
    {
        // Each step is a 600×300 panel at (660, 240) holding a title, one input returned through
        // input, and one button.
        var s = Img(name, p, 660, 240, 600, 300, Side, 1, active).gameObject;
        Txt("Title", s, 50, 20, 500, 40, title);
        input = Inp("Input", s, 50, 90, 500, 50, hint);
        L(Btn("Button", s, 50, 170, 500, 56, label).onClick, target, method);
        return s;
    }

    // ---- building blocks ----

    static GameObject O(string name, GameObject parent, float x, float y, float w, float h, bool active = true)
    {
        // Created with a RectTransform, so R's cast on this object always succeeds.
        var go = new GameObject(name, typeof(RectTransform));
        var rt = R(go);
        // Passing false keeps the local values as given, not the world position.
        if (parent != null) rt.SetParent(parent.transform, false);
        // Anchor and pivot at the top-left; y is negated because UI y grows upward, so (10, 60)
        // becomes anchoredPosition (10, -60).
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0, 1);
        rt.sizeDelta = new Vector2(w, h);
        rt.anchoredPosition = new Vector2(x, -y);
        // Deactivated only after parenting and sizing.
        if (!active) go.SetActive(false);
        return go;
    }

    static RectTransform R(GameObject go) => (RectTransform)go.transform;
    static T A<T>(GameObject go) where T : Component => go.AddComponent<T>();
    static Image I(Component c) => c.GetComponent<Image>();
    static TMP_Text Lbl(Button b) => b.transform.GetChild(0).GetComponent<TMP_Text>();
    /// <summary>
    /// Splits 0xRRGGBB into channels over 255: 0x00FF80 gives (0, 1, 128/255).
    /// </summary>
    static Color Col(int rgb, float a = 1) => new Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f, a);
    static void L(UnityEventBase e, Object target, string method, object arg = null) => e.AddPersistentListener(target, method, arg);
    /// <summary>
    /// Passes the bool as SetActive's argument.
    /// </summary>
    static void Show(UnityEventBase e, GameObject go, bool on) => L(e, go, "SetActive", on);

    // Centred in its parent, pivot in the middle.
    static T Mid<T>(T g) where T : Component
    {
        var rt = g.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
        // Centring replaces any earlier x and y.
        rt.anchoredPosition = Vector2.zero;
        return g;
    }

    static Image Img(string name, GameObject p, float x, float y, float w, float h, int rgb = Side, float a = 1, bool active = true)
    {
        var i = A<Image>(O(name, p, x, y, w, h, active));
        i.color = Col(rgb, a);
        return i;
    }

    static TMP_Text Txt(string name, GameObject p, float x, float y, float w, float h, string text, bool active = true)
    {
        var t = A<TextMeshProUGUI>(O(name, p, x, y, w, h, active));
        t.text = text;
        return t;
    }

    // A button: image, hover colour, hand cursor; child 0 is its label when it has one.
    static Button Btn(string name, GameObject p, float x, float y, float w, float h, string label, int rgb = Accent, bool active = true)
    {
        var i = Img(name, p, x, y, w, h, rgb, 1, active);
        // The sliced sprite comes from _sliced; the label child, when present, covers the whole
        // button.
        i.sprite = _sliced;
        if (label != null) Txt("Text", i.gameObject, 0, 0, w, h, label);
        A<HandCursor>(i.gameObject);
        // Every button gets the same hover colour; Tab builds on this component.
        A<ButtonInteractive>(i.gameObject).EnterColor = Col(0x404249);
        return A<Button>(i.gameObject);
    }

    // A text that acts as a link: underlined on hover.
    static Button Link(string name, GameObject p, float x, float y, float w, float h, string text)
    {
        var t = Txt(name, p, x, y, w, h, text);
        t.color = Col(0x00a8fc);
        A<SetUnderline>(t.gameObject);
        A<HandCursor>(t.gameObject);
        return A<Button>(t.gameObject);
    }

    // A tab of the friends header: stays highlighted once pressed, reset when another tab is pressed.
    static Button Tab(string name, GameObject p, float x, float w, string label)
    {
        // y 12 and height 36 centre the tab in the 60-high header.
        var b = Btn(name, p, x, 12, w, 36, label, Back);
        var bi = b.GetComponent<ButtonInteractive>();
        bi.Type = TypeInteractive.Down;
        bi.DownColor = Col(0x404249);
        var ti = A<TextInteractive>(b.gameObject);
        ti.Text = Lbl(b);
        ti.TypeInteractive = TypeInteractive.Down;
        ti.Color = Col(0x00a8fc);
        // When the tracker resets, both the background colour and the label colour go back.
        var st = A<ButtonStateTracker>(b.gameObject);
        st.Button = b;
        L(st.OnButtonStateReset, bi, "ResetColor");
        L(st.OnButtonStateReset, ti, "ResetText");
        return b;
    }

    // A TMP input field: child 0 "Text Area" holds the caret (0), placeholder (1) and text (2), as TMP lays it out.
    static TMP_InputField Inp(string name, GameObject p, float x, float y, float w, float h, string hint)
    {
        var go = Img(name, p, x, y, w, h, Dark).gameObject;
        // The text area is inset 10 px on each side of the field.
        var area = O("Text Area", go, 10, 0, w - 20, h);
        O("Caret", area, 0, 0, w - 20, h);
        var ph = Txt("Placeholder", area, 0, 0, w - 20, h, hint);
        ph.color = Col(0x80848e);
        var f = A<TMP_InputField>(go);
        // The text child is created after the placeholder, so caret, placeholder and text keep
        // indices 0, 1 and 2.
        f.textComponent = Txt("Text", area, 0, 0, w - 20, h, "");
        A<IbeamCursor>(go);
        return f;
    }

    // Tab moves from each field to the next, the last back to the first.
    static void Chain(params TMP_InputField[] fields)
    {
        for (int i = 0; i < fields.Length; i++)
        {
            var s = A<SwitchInputField>(fields[i].gameObject);
            s.InputField = fields[i];
            // The modulo sends the last field back to the first; a single field follows itself.
            s.ToFollow = fields[(i + 1) % fields.Length];
        }
    }

    // A scroll view: Viewport, then Content (a one-column grid when cw > 0).
    static ScrollRect Scroll(string name, GameObject p, float x, float y, float w, float h, float cw = 0, float ch = 0, bool active = true, bool custom = false)
    {
        // The scroll root and its viewport are transparent (alpha 0).
        var go = Img(name, p, x, y, w, h, Back, 0, active).gameObject;
        var sr = custom ? A<CustomScrollRect>(go) : A<ScrollRect>(go);
        var view = Img("Viewport", go, 0, 0, w, h, Back, 0).gameObject;
        // Content starts at zero height, and only gets a grid when a cell width is given.
        var content = O("Content", view, 0, 0, w, 0);
        if (cw > 0) Grid(content, cw, ch);
        sr.viewport = R(view);
        sr.content = R(content);
        return sr;
    }

    static GridLayoutGroup Grid(GameObject go, float cw, float ch)
    {
        var g = A<GridLayoutGroup>(go);
        g.cellSize = new Vector2(cw, ch);
        // Every grid gets a GridResizer alongside it.
        A<GridResizer>(go);
        return g;
    }

    static RotateUtil Spinner(string name, GameObject p, float cx, float cy)
    {
        var i = Img(name, p, cx, cy, 64, 64, White, 1, false);
        i.sprite = _circle;
        // Set after Img's top-left placement, the centre pivot makes (cx, cy) the spinner's
        // centre.
        R(i.gameObject).pivot = new Vector2(0.5f, 0.5f);
        // At x -68 the 200-px label is centred under the 64-px circle, since (64 − 200) / 2 = -68.
        Txt("Text", i.gameObject, -68, 70, 200, 30, "Загрузка...");
        return A<RotateUtil>(i.gameObject);
    }

    // A person's row parts: round avatar (child 0), status dot inside its ring (child 1), name (child 2).
    static (Image, Image, TMP_Text) Who(GameObject p, float h, float w)
    {
        // s leaves an 8-px margin above and below: h 60 gives a 44-px avatar.
        float s = h - 16;
        var photo = Img("Avatar", p, 8, 8, s, s, White);
        // The ring is placed relative to p at (s − 6, s − 6): for h 60 it spans 38 to 56,
        // overlapping the avatar's lower right corner (8 to 52).
        var ring = Img("StatusBg", p, s - 6, s - 6, 18, 18, Side);
        var status = Img("Status", ring.gameObject, 2, 2, 14, 14, 0x80848e);
        photo.sprite = ring.sprite = status.sprite = _circle;
        // The name starts 8 px after the avatar at s + 16, and y of h/2 − 13 centres its 26-px
        // height on the row.
        return (photo, status, Txt("Username", p, s + 16, h / 2 - 13, w, 26, ""));
    }

    static Sprite Spr(string name)
    {
        // A blank 8×8 texture with a centred pivot; only the name tells these sprites apart.
        var s = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
        s.name = name;
        return s;
    }
}
