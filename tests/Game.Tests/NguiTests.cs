/*
 * Tests standalone UI behaviours on GameObjects built inside each test rather than in a started
 * game. It covers link taps in labels, focus moving between inputs on submit, the inventory
 * example (database, equipment, storage slots), fill and tween animations, scroll-view reveal, and
 * a store button switch. Objects come from Make<T>, from Inactive when components need setting up
 * before they enable, and from Placeholders.AsPrefab for templates. Clicks and typed commands go
 * through Player.Execute, and time passes through Player.Frame and Player.Wait. Static flags the
 * tests change are put back by the constructor or in finally blocks.
 */
using System;
using System.IO;
using DG.Tweening;
using UnityEngine;
using Xunit;

/// <summary>Jobs 29-31 through the first commit's scripts: links and inputs, the inventory example, small behaviours.</summary>
public class NguiTests : GameTest
{
    /// <summary>
    /// xUnit makes a new instance for every test, so these two statics are cleared before each one.
    /// Otherwise they would keep what the previous test left.
    /// </summary>
    public NguiTests()
    {
        NextOnSubmit.lastClickedInput = null;
        UIItemSlot.mDraggedItem = null;
    }

    /// <summary>
    /// Creating the object inactive delays Awake and OnEnable of added components until the test
    /// activates it, after its fields are set. SetParent with false keeps the local transform as
    /// given.
    /// </summary>
    static GameObject Inactive(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    [Fact]
    public void LinkTapOpensTheLinkInAWebViewOtherTapsRunTheAction()
    {
        // Port 0 lets the server pick a free port, and GAME_SERVER points the game at it. The
        // finally block clears the variable so later tests don't reach this disposed server.
        using var server = GameServer.ServerHost.Start(0, Path.Combine(RepoDir, "stubs", "Server", "data"));
        Environment.SetEnvironmentVariable("GAME_SERVER", server.BaseUrl);
        try
        {
            var prefab = Placeholders.AsPrefab(new GameObject("WebView"));
            prefab.AddComponent<UniWebView>();
            var link = Make<openlnkInText>("Link");
            link.UniWebPrefab = prefab;
            // The number after "click Link" is a character position in the visible text "Read the
            // story now". Position 2 falls in "Read", 7 inside "the story" (positions 5 to 13),
            // and 15 in "now".
            link.theLinkLabel.text = "Read [url=https://settings-server.example/7][b]the story[/b][/url] now";
            int actions = 0;
            link.OnClickAction.AddListener(() => actions++);

            Player.Execute("click Link 2");   // "Read"
            Assert.Equal(1, actions);
            Assert.Null(UnityEngine.Object.FindObjectOfType<UniWebView>());

            // A tap on the link spawns a UniWebView from the prefab with the link's URL and logs
            // the load line, and OnClickAction does not run.
            string log = Player.Execute("click Link 7");   // inside "the story"
            var view = UnityEngine.Object.FindObjectOfType<UniWebView>();
            Assert.Equal("https://settings-server.example/7", view.url);
            Assert.Contains("WEB VIEW LAODED!", log);
            Assert.Equal(1, actions);   // the link replaced the action

            Player.Execute("click Link 15");  // "now"
            Assert.Equal(2, actions);
        }
        finally { Environment.SetEnvironmentVariable("GAME_SERVER", null); }
    }

    [Fact]
    public void SubmitMovesFocusOnlyFromTheInputClickedLast()
    {
        var phone = Make<UIInput>("Phone");
        var code = Make<UIInput>("Code");
        var next = phone.gameObject.AddComponent<NextOnSubmit>();
        code.gameObject.AddComponent<NextOnSubmit>();
        // Phone's submit is wired to NextOnSubmit.onSubmit with Code as its first parameter, the
        // input that focus should move to.
        var toCode = new EventDelegate(next, "onSubmit");
        toCode.parameters[0].obj = code;
        phone.onSubmit.Add(toCode);

        // No input has been clicked yet, so lastClickedInput is null and submit moves nothing.
        phone.Submit();
        Assert.False(code.isSelected);

        // After Phone is clicked, submit selects and hovers Code and records Code as
        // lastClickedInput. Phone is then no longer the last clicked input, so its next submit
        // does nothing.
        Player.Execute("click Phone");
        phone.Submit();
        Assert.True(code.isSelected);
        Assert.Same(code.gameObject, UICamera.hoveredObject);
        Assert.Equal("Code", NextOnSubmit.lastClickedInput);

        code.isSelected = false;
        phone.Submit();
        Assert.False(code.isSelected);
    }

    [Fact]
    public void ActionButtonClickRunsItsEvent()
    {
        var button = Make<ActionButton>("Action");
        int runs = 0;
        button.onClick.AddListener(() => runs++);

        Player.Execute("click Action");

        Assert.Equal(1, runs);
    }

    /// <summary>
    /// minItemLevel equals maxItemLevel, so the tests can assert each item's exact level.
    /// </summary>
    static InvBaseItem Item(InvDatabase db, int id16, string name, InvBaseItem.Slot slot, int level)
    {
        var item = new InvBaseItem { id16 = id16, name = name, slot = slot, minItemLevel = level, maxItemLevel = level };
        db.items.Add(item);
        return item;
    }

    [Fact]
    public void EquipItemsWearsEachKnownItemInItsSlot()
    {
        var db = new GameObject("Items").AddComponent<InvDatabase>();
        db.databaseID = 1;
        Item(db, 3, "Sword", InvBaseItem.Slot.Weapon, 5).attachment = Placeholders.AsPrefab(new GameObject("SwordModel"));
        Item(db, 4, "Buckler", InvBaseItem.Slot.Shield, 2);

        var hero = Inactive("Hero");
        var hand = new GameObject("Hand");
        hand.transform.SetParent(hero.transform, false);
        hand.AddComponent<InvAttachmentPoint>().slot = InvBaseItem.Slot.Weapon;
        // A full item ID puts the database ID above the low 16 bits. For example, (1 << 16) | 3 =
        // 65539 names item 3 of database 1. Item 9 is not registered, and nothing fills Boots.
        hero.AddComponent<EquipItems>().itemIDs = new[] { (1 << 16) | 3, (1 << 16) | 4, (1 << 16) | 9 };
        // Activating only after itemIDs is set gives EquipItems its list. One frame later
        // InvEquipment holds the items, the sword model hangs under the Weapon attachment point,
        // and EquipItems has removed itself.
        hero.SetActive(true);
        Player.Frame();

        var eq = hero.GetComponent<InvEquipment>();
        Assert.Equal("Sword", eq.GetItem(InvBaseItem.Slot.Weapon).baseItem.name);
        Assert.Equal(5, eq.GetItem(InvBaseItem.Slot.Weapon).itemLevel);
        Assert.Equal(2, eq.GetItem(InvBaseItem.Slot.Shield).itemLevel);
        Assert.Null(eq.GetItem(InvBaseItem.Slot.Boots));
        // StartsWith allows for the suffix Unity appends to instantiated copies.
        Assert.StartsWith("SwordModel", hand.transform.GetChild(0).name);
        Assert.Null(hero.GetComponent<EquipItems>());
    }

    [Fact]
    public void SlotClicksMoveARandomItemFromEquipmentToStorage()
    {
        var db = new GameObject("Items").AddComponent<InvDatabase>();
        Item(db, 0, "Boots", InvBaseItem.Slot.Boots, 7);
        var eq = new GameObject("Hero").AddComponent<InvEquipment>();
        new GameObject("Loot").AddComponent<EquipRandomItem>().equipment = eq;

        // The slot is built inactive so its equipment and slot are set before it enables.
        var slot = Inactive("BootSlot").AddComponent<UIEquipmentSlot>();
        slot.equipment = eq;
        slot.slot = InvBaseItem.Slot.Boots;
        slot.gameObject.SetActive(true);

        var template = Placeholders.AsPrefab(new GameObject("SlotTemplate"));
        template.AddComponent<UIStorageSlot>();
        // maxItemCount 2 and maxRows 1 give one row of two slots, Slot0 and Slot1, built from the
        // template during the frame below.
        var bag = Inactive("Bag").AddComponent<UIItemStorage>();
        bag.template = template;
        bag.maxItemCount = 2;
        bag.maxRows = 1;
        bag.gameObject.SetActive(true);
        Player.Frame();

        // Loot equips a random database item. Boots is the only one registered, so the result is
        // fixed.
        Player.Execute("click Loot");
        Assert.Equal("Boots", eq.GetItem(InvBaseItem.Slot.Boots).baseItem.name);

        // Clicking the equipped slot empties it and holds the item as the dragged item. Clicking
        // Bag/Slot1 puts it there, so only index 1 holds it with level 7.
        Player.Execute("click BootSlot");
        Assert.Null(eq.GetItem(InvBaseItem.Slot.Boots));
        Player.Execute("click Bag/Slot1");
        Assert.Equal(7, bag.GetItem(1).itemLevel);
        Assert.Null(bag.GetItem(0));
        Assert.Contains("Slot1  [holds ", Player.Execute("screen Bag"));
    }

    [Fact]
    public void TypedAddCommandsSetUpAnInventoryWhoseSlotsMoveAnItem()
    {
        string added = "";
        // Builds a similar inventory from typed add commands alone: JSON arrays for lists, enum
        // fields by name or number, @Name for object references and null for none. All printed
        // output is joined into added.
        foreach (var line in new[] {
            @"add Items InvDatabase items=[{""id16"":1,""name"":""Sword"",""slot"":""Weapon""},{""id16"":2,""name"":""Shield"",""slot"":2}]",
            "add Hero EquipItems itemIDs=[1,2]",
            "add Bag UIItemStorage maxItemCount=2",
            "add WeaponSlot UIEquipmentSlot equipment=@Hero slot=Weapon",
            "add LooseSlot UIEquipmentSlot equipment=null slot=Weapon",
            "click WeaponSlot", "click LooseSlot", "click Bag/Slot1" })
            added += Player.Execute(line);

        Assert.Contains("Added UIEquipmentSlot to WeaponSlot; made WeaponSlot, WeaponSlot/icon", added);
        // WeaponSlot was emptied by its click, and LooseSlot has no equipment to take from. The
        // Sword ends in Slot1 with one word before its name and a level.
        Assert.Contains("WeaponSlot  [empty]", Player.Execute("screen WeaponSlot"));
        Assert.Contains("LooseSlot  [empty]", Player.Execute("screen LooseSlot"));
        string bag = Player.Execute("screen Bag");
        Assert.Matches(@"Slot1  \[holds \w+ Sword \(level \d+\)\]", bag);
        Assert.Contains("Slot0  [empty]", bag);
        // maxItemCount 2 means no Slot2 exists.
        Assert.DoesNotContain("Slot2", bag);
        Assert.DoesNotContain("storage", bag);
        Assert.Contains("=> True", Player.Execute("call Hero InvEquipment.HasEquipped Shield"));
    }

    [Fact]
    public void AnimatedFillOverridesTheSpriteFillEveryFrame()
    {
        // After one frame AnimatedFill's 0.7 replaces the 0.2 written straight to the sprite.
        var sprite = Make<UISprite>("Bar");
        var anim = sprite.gameObject.AddComponent<AnimatedFill>();
        anim.fillAmount = 0.7f;
        sprite.fillAmount = 0.2f;

        Player.Frame();

        Assert.Equal(0.7f, sprite.fillAmount, 3);
    }

    /// <summary>
    /// The fade goes to alpha 0 and does not start itself, so only the behaviour under test can
    /// play it.
    /// </summary>
    static DOTweenAnimation Fade(GameObject go)
    {
        var tween = go.AddComponent<DOTweenAnimation>();
        tween.animationType = DOTweenAnimationType.Fade;
        tween.endValueFloat = 0f;
        tween.autoPlay = false;
        return tween;
    }

    [Fact]
    public void AnimationOnEnableReplaysFromTheStartEachEnable()
    {
        var go = Inactive("Badge");
        var widget = go.AddComponent<UIWidget>();
        go.AddComponent<AnimationOnEnable>().Animation = Fade(go);

        // Enabling starts the fade, and alpha is near 0.5 after half a second.
        go.SetActive(true);
        Player.Wait(0.5f);
        Assert.Equal(0.5f, widget.alpha, 1);

        // Disabling then enabling rewinds to alpha 1 before any time passes, and after 1.1 more
        // seconds the fade has reached 0.
        go.SetActive(false);
        go.SetActive(true);
        Assert.Equal(1f, widget.alpha, 3);
        Player.Wait(1.1f);
        Assert.Equal(0f, widget.alpha, 3);
    }

    /// <summary>
    /// Vector4 is centre x, centre y, width, height, so the visible y range is -100 to 100.
    /// </summary>
    static UIScrollView List()
    {
        var sv = new GameObject("List").AddComponent<UIScrollView>();
        sv.movement = UIScrollView.Movement.Vertical;
        var panel = sv.gameObject.AddComponent<UIPanel>();
        panel.clipping = UIDrawCall.Clipping.SoftClip;
        panel.baseClipRegion = new Vector4(0, 0, 300, 200);
        return sv;
    }

    [Fact]
    public void ItemAnimatesOnlyOnceScrolledIntoView()
    {
        var sv = List();
        var item = Inactive("Item", sv.transform);
        // At y = -400 the 50-high item lies far below the clip region, so its fade must not start
        // and alpha stays 1.
        item.transform.localPosition = new Vector3(0, -400, 0);
        var widget = item.AddComponent<UIWidget>();
        widget.height = 50;
        var visible = item.AddComponent<OnScrollviewVisible>();
        visible.Scrollview = sv;
        visible.Panel = sv.panel;
        visible.Animation = Fade(item);
        item.SetActive(true);

        Player.Wait(0.5f);
        Assert.Equal(1f, widget.alpha, 3);

        // Dragging the content up by 400 brings the item to about y 0, inside the view. Its fade
        // then starts and alpha drops below 0.9.
        sv.Press(true);
        sv.MoveRelative(new Vector3(0, 400, 0));
        sv.Press(false);
        Player.Wait(0.5f);
        Assert.True(widget.alpha < 0.9f);
    }

    [Fact]
    public void EnabledPageResetsItsScrollAndFadesIn()
    {
        var sv = List();
        var row = new GameObject("Row");
        row.transform.SetParent(sv.transform, false);
        row.transform.localPosition = new Vector3(0, 50, 0);
        row.AddComponent<UIWidget>();
        // The list is scrolled 300 up before the page exists, so the reset has an offset to undo.
        sv.MoveRelative(new Vector3(0, 300, 0));

        var page = Inactive("Page");
        var panel = page.AddComponent<UIPanel>();
        var reset = page.AddComponent<OnEnableResetClipping>();
        reset.Scrollview = sv;
        reset.Panel = panel;
        reset.FadeIn = true;
        // With FadeIn, enabling drops the page panel to alpha 0 at once. Within 0.15 s the scroll
        // view is back at y 0, and 0.6 s later the panel is fully shown.
        page.SetActive(true);
        Assert.Equal(0f, panel.alpha);

        Player.Wait(0.15f);
        Assert.Equal(0f, sv.transform.localPosition.y, 3);
        Player.Wait(0.6f);
        Assert.Equal(1f, panel.alpha, 3);
    }

    [Fact]
    public void StoreButtonFollowsTheStoreSwitchOnEachEnable()
    {
        // Each enable reads the static Main.disable_store. While it is true the click handler
        // doesn't run and the shadow is hidden. After a re-enable with it false, both come back.
        // The finally block restores false for other tests.
        var go = Inactive("Store");
        var store = go.AddComponent<paymentUseStoreButton>();
        store.Button = go.AddComponent<UIButton>();
        int clicks = 0;
        store.Button.onClick.Add(new EventDelegate(() => clicks++));
        try
        {
            Main.disable_store = true;
            go.SetActive(true);
            Player.Execute("click Store");
            Assert.Equal(0, clicks);
            Assert.False(store.ButtonShadow.activeSelf);

            go.SetActive(false);
            Main.disable_store = false;
            go.SetActive(true);
            Player.Execute("click Store");
            Assert.Equal(1, clicks);
            Assert.True(store.ButtonShadow.activeSelf);
        }
        finally { Main.disable_store = false; }
    }
}
