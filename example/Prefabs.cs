// The prefabs GameResources.Prefabs loads, built as the project's prefab assets would hold them and
// registered with Resources under "Prefabs/<Name>". Child order is what the scripts index.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    /// <summary>
    /// Builds each prefab in code as a root with components, child objects and persistent
    /// listeners, then stores it in Resources through Reg under its root's name. Fields of the view
    /// scripts are set to the children made right beside them, so every view is wired before
    /// anything copies it. The builders come from Scene's shared helpers, so sizes and positions
    /// follow their top-left placement, and URLs come from U. This method therefore must run after
    /// Build has set _server and the shared sprites, and before Emojis or other code instantiates
    /// from GameResources.Prefabs.
    /// </summary>
    static void BuildPrefabs()
    {
        Reg(Message());
        Reg(MessagePhoto());
        Reg(MessageBox());
        Reg(User());
        Reg(AddFriend());
        Reg(RequestFriend());
        Reg(MembersGroup());
        Reg(SelectAddUsers());
        Reg(AttachedImage());
        Reg(CategoryEmoji());
        Reg(Emojy());
    }

    /// <summary>
    /// The key comes from the GameObject's name, not the method's, so SelectAddUsers registers as
    /// "Prefabs/SelectAddUsersInGroupView".
    /// </summary>
    static void Reg(GameObject go) => Resources.Register("Prefabs/" + go.name, go);

    /// <summary>
    /// A parentless image at (0, 0) that serves as a prefab root; alpha 0 leaves an invisible but
    /// present Image.
    /// </summary>
    static GameObject Root(string name, float w, float h, int rgb = Side, float a = 1) => Img(name, null, 0, 0, w, h, rgb, a).gameObject;

    static GameObject Message()
    {
        // The root is fully transparent (colour 0, alpha 0); the visible tint is the Background
        // child, which starts hidden.
        var m = Root("Message", 1280, 80, 0, 0);
        var v = A<MessageView>(m);
        A<LayoutElement>(m);
        // 900 matches the right edge of the Message text below, which starts at x 70 and is 830
        // wide.
        v.SpacingWidthView = 900;
        v.Background = Img("Background", m, 0, 0, 1280, 80, Accent, 0.3f, false).rectTransform;
        // The quoted message sits above the row; the row moves down by half its height.
        var ap = Img("Answer", m, 70, -30, 600, 30, Side, 1, false).gameObject;
        // The answer parts sit inside the Answer panel, so their positions are relative to it, not
        // to the row.
        v.AnswerView = new AnswerView
        {
            Panel = (RectTransform)ap.transform, Image = Img("Avatar", ap, 5, 5, 20, 20, White),
            Username = Txt("Username", ap, 30, 3, 150, 24, ""), Message = Txt("Message", ap, 185, 3, 410, 24, "")
        };
        v.AnswerView.Image.sprite = _circle;
        // The avatar sits at (0, 0) inside a transparent AvatarMask, which carries the (10, 5)
        // position.
        v.Avatar = Img("Avatar", Img("AvatarMask", m, 10, 5, 50, 50, 0, 0).gameObject, 0, 0, 50, 50, White);
        v.Avatar.sprite = _circle;
        // The assignment inside the call also stores the text in the view's field while Hl
        // attaches the highlighter to it.
        v.NameHighlightCopyFreeform = Hl(v.Username = Txt("Username", m, 70, 5, 300, 25, ""));
        v.TimeHighlightCopyFreeform = Hl(v.TimeStamp = Txt("Time", m, 380, 8, 200, 20, ""));
        v.MessageHighlightCopyFreeform = Hl(v.Message = Txt("Message", m, 70, 35, 830, 40, ""));
        // The photo grid starts at y 80, the bottom edge of the 80-high row, with zero height.
        var grid = O("Photos", m, 70, 80, 500, 0);
        v.ImageGrid = A<PhotoGridLayout>(grid);
        v.ImageGrid.Content = R(O("Content", grid, 0, 0, 500, 0));
        A<ImageGrid>(grid).ContentPhoto = v.ImageGrid.Content; // the older fixed-column grid, same content
        // Zero-size markers that give only a position; PointHintAction sits 20 px above the row's
        // top, near its right side.
        v.PointTime = O("PointTime", m, 5, 8, 0, 0).transform;
        v.PointHintAction = O("PointHintAction", m, 1060, -20, 0, 0).transform;
        return m;
    }

    static HighlightCopyFreeform Hl(TMP_Text t)
    {
        // The highlighter goes on the text's own GameObject and is pointed at that text; the view
        // keeps the returned component.
        var h = A<HighlightCopyFreeform>(t.gameObject);
        h.Text = t;
        return h;
    }

    // The photo is the root image; a copy button shows on hover.
    static GameObject MessagePhoto()
    {
        var p = Root("MessagePhoto", 200, 200, White);
        var v = A<MessageImageView>(p);
        v.Image = I(p.transform);
        v.Button = A<Button>(p);
        A<HandCursor>(p);
        var c = v.CopyImage = A<CopyImage>(p);
        c.Image = v.Image;
        // The copy button starts hidden.
        c.Button = Btn("CopyButton", p, 160, 5, 35, 35, "⧉", 0x111214, false);
        c.PointMessageBox = O("PointMessageBox", p, 100, -30, 0, 0).transform;
        // DisplayPanel is given the copy button's Image, not its GameObject.
        A<DisplayPanel>(p).Panel = I(c.Button);
        return p;
    }

    static GameObject MessageBox()
    {
        var b = Root("MessageBox", 300, 50, 0x111214);
        // Unlike Root's top-left pivot, the box is pivoted at its centre.
        R(b).pivot = new Vector2(0.5f, 0.5f);
        Txt("Text", b, 50, 10, 230, 30, "");
        Img("Icon", b, 10, 10, 30, 30, Green);
        // ErrorIcon shares the Icon's place and starts hidden.
        Img("ErrorIcon", b, 10, 10, 30, 30, Red, 1, false);
        return b;
    }

    static GameObject User()
    {
        var u = Root("User", 280, 60);
        var d = A<DiscussionView>(u);
        (d.Photo, d.Status, d.Username) = Who(u, 60, 200);
        // A persistent listener calls the view's OnClick, stored the way a serialized scene
        // listener would be.
        L(A<Button>(u).onClick, d, "OnClick");
        A<HandCursor>(u);
        A<ButtonInteractive>(u).EnterColor = Col(0x404249);
        return u;
    }

    static GameObject AddFriend()
    {
        var a = Root("AddFriend", 1000, 70);
        var v = A<AddFriendView>(a);
        // U reads _server, which is why the prefabs can only be built after Build has trimmed and
        // stored it.
        v.URL = U("addFriend");
        (v.Image = Img("Avatar", a, 10, 10, 50, 50, White)).sprite = _circle;
        v.Username = Txt("Username", a, 70, 8, 400, 28, "");
        v.Status = Txt("Status", a, 70, 38, 600, 24, "");
        L((v.Button = Btn("AddButton", a, 800, 13, 180, 44, "Добавить")).onClick, v, "OnAdd");
        return a;
    }

    static GameObject RequestFriend()
    {
        var r = Root("RequestFriend", 1000, 70);
        var w = A<WaitingUsersView>(r);
        w.URLCancel = U("cancelRequest");
        w.URLApply = U("applyFriend");
        (w.Image, w.StateStatus, w.Username) = Who(r, 70, 400);
        w.Status = Txt("Status", r, 70, 44, 600, 22, "");
        // Apply starts hidden and is exposed as a GameObject so the view can show it; Cancel stays
        // visible.
        var apply = Btn("ApplyFriend", r, 840, 13, 60, 44, "✓", Green, false);
        w.ApplyFriend = apply.gameObject;
        L(apply.onClick, w, "OnApply");
        L(Btn("Cancel", r, 910, 13, 60, 44, "✕", Red).onClick, w, "OnCancel");
        return r;
    }

    static GameObject MembersGroup()
    {
        var g = Root("MembersGroup", 280, 50);
        var u = A<UserInfo>(g);
        (u.Photo, u.Status, u.Username) = Who(g, 50, 200);
        return g;
    }

    static GameObject SelectAddUsers()
    {
        var s = Root("SelectAddUsersInGroupView", 380, 50);
        A<Button>(s);
        A<HandCursor>(s);
        var v = A<SelectAddUsersInGroupView>(s);
        (v.Photo, v.Status, v.Username) = Who(s, 50, 250);
        // The check mark starts hidden.
        v.Icon = Img("Check", s, 340, 12, 26, 26, Green, 1, false).gameObject;
        return s;
    }

    // The picture is the root image; its delete button sits at the corner.
    static GameObject AttachedImage()
    {
        var a = Root("AttachedImage", 200, 150, White);
        var v = A<AttachedImageView>(a);
        v.Image = I(a.transform);
        L((v.ButtonDelete = Btn("ButtonDelete", a, 5, 5, 30, 30, "✕", Red)).onClick, v, "OnDelete");
        return a;
    }

    static GameObject CategoryEmoji()
    {
        // Made with O, not Root, so this root has no Image.
        var c = O("CategoryEmojiView", null, 0, 0, 380, 100);
        var v = A<CategoryEmojiView>(c);
        v.Title = Txt("Title", c, 10, 10, 360, 30, "");
        // Content starts just under the 30-high title at y 40, with zero height; its grid uses
        // 40×40 cells, the Emojy prefab's size.
        v.Content = R(O("Content", c, 10, 40, 360, 0));
        A<GridLayoutGroup>(v.Content.gameObject).cellSize = new Vector2(40, 40);
        return c;
    }

    // Child 0 is the hover highlight (EmojyView.Image), child 1 the sprite code.
    static GameObject Emojy()
    {
        // A transparent root, so only the highlight and the code show.
        var e = Root("Emojy", 40, 40, 0, 0);
        A<Button>(e);
        A<HandCursor>(e);
        var v = A<EmojyView>(e);
        // Highlight is child 0 and starts hidden; it uses the same grey that buttons use on hover.
        v.Image = Img("Highlight", e, 0, 0, 40, 40, 0x404249, 1, false);
        v.Code = Txt("Code", e, 0, 0, 40, 40, "");
        return e;
    }
}
