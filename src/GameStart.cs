using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Builds what the two scenes hold: the app-wide modules before the first scene loads, the bootstrap
/// object when "bootstrap" loads, and the Main object with one child per view when "Main" loads.
/// Serialized fields are left to the engine's placeholders; only what no placeholder can guess is set here.
/// </summary>
public static class GameStart
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void BuildBootstrap()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;

        GameObject app = new GameObject("App");
        Object.DontDestroyOnLoad(app);
        // The popups start hidden, what they show inside them.
        MessagePanel message = Add<MessagePanel>(app);
        Inside(message.panel, message.title, message.message, message.icon);
        Coach coach = Add<Coach>(app);
        Inside(coach.bubble, coach.tip, coach.heading);
        InformationLoader info = Add<InformationLoader>(app);
        Inside(info.panel, info.info, info.processing.transform, info.success.transform);
        ConfirmationModalController confirm = Add<ConfirmationModalController>(app);
        Inside(confirm.modal, confirm.title, confirm.text, confirm.btn1Label, confirm.btn2Label);
        QuestionModalController question = Add<QuestionModalController>(app);
        Inside(question.modal, question.header, question.info, question.question, question.answer1, question.answer2);
        FBModal fb = Add<FBModal>(app);
        Inside(fb.modal, fb.text);
        fb.text.text = I2.Loc.LocalizationManager.GetTermTranslation("fbcon");
        FBShare share = Add<FBShare>(app);
        Inside(share.modal, share.text);
        Hide(Add<Loader>(app).spinner, message.panel, coach.bubble, info.panel, confirm.modal, question.modal,
            fb.modal, share.modal, Add<VipFreeInfoController>(app).vipInfoGameObject);
        Add<StorePurchaseModule>(app);
        Add<AppsFlyerController>(app);
        Add<LordezaCrashReporter>(app);
        Add<ConnectionManager>(app);
        Add<UserNotificationsModule>(app);
        Add<AdsManager>(app);
        Add<BlockInput>(app).utilWidget.alpha = 0;
        Add<UserModalController>(app).mainWidget.alpha = 0;

        PaymentModule pay = Add<PaymentModule>(app);
        MobilePayModule mobile = pay._mobilePayModule;
        Hide(pay.OutOfMatchFeature, pay.OutOfMatchFeature_NoAds, pay.MatchFeature, pay.MatchFeature_NoAds,
            pay.MatchPlay, pay.MatchPlay_NoAds, pay.EnterMatch, pay.EnterMatch_NoAds, pay.DisableFocus,
            pay.Payment_method, pay.Payment_method_subscription, pay.subscriptionInfo, pay.subscriptionCancelInfo,
            mobile.gameObject, mobile.payment_info, mobile.confirmation, mobile.enter_pin, mobile.invalid_pin,
            mobile.pin_resend_success, mobile.successful, mobile.successful_match, mobile.unsuccessful);
        PaymentScreensStart.SetUp();
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "bootstrap")
        {
            bootstrap boot = new GameObject("bootstrap").AddComponent<bootstrap>();
            Hide(boot.updateWarning, boot.ConnectionErrorPopup, boot._maintanceWidget.gameObject);
        }
        if (scene.name != "Main")
            return;

        GameObject main = new GameObject("Main");
        AddView<ScheduleCtrl>(main, "matches");
        AddView<LeadersCtrl>(main, "leaders");
        AddView<StandingsCtrl>(main, "standings");
        AddView<NewsView>(main, "news");
        AddView<profilectrl>(main, "userview").isUserView = true;
        AddView<profilectrl>(main, "profile");
        AddView<MatchCtrl>(main, "match");
        AddView<MailCtrl>(main, "mail");
        AddView<StarsController>(main, "stars");
        AddView<AchievsCtrl>(main, "achievements");
        AddView<SettingsCtrl>(main, "settings");
        AddView<userDataCtrl>(main, "userdata");
        AddView<LoginCtrl>(main, "login2");

        // The top bar of the schedule: its popup hands the value to the view.
        TopMenuCtrl top = Add<TopMenuCtrl>(main.transform.Find("matches").gameObject);
        UIPopupList popup = Add<UIPopupList>(top.gameObject);
        EventDelegate.Add(popup.onChange, top.selectionChanged);

        // The e-mail sign-up view: its first sub view shows on opening; the code sub view is named.
        View signup = AddView<View>(main, "signup");
        AddSubView<SubView>(signup, "Email").isMainSubView = true;
        AddSubView<submittedSubViewController>(signup, "Submitted").showTweens = new UITweener[0];
        AddSubView<SubView>(signup, "Code");

        // The bottom menu starts with the schedule's line lit.
        btmMenuCtrl menu = Add<btmMenuCtrl>(main);
        Hide(menu.Lines[1], menu.Lines[2], menu.Lines[3], menu.Lines[4]);
        // The news panel starts hidden, its list inside it; a news row is a prefab.
        NewsController news = Add<NewsController>(main);
        news.panel.alpha = 0;
        news.ScrollView.transform.SetParent(news.panel.transform, false);
        news.Grid.transform.SetParent(news.ScrollView.transform, false);
        Placeholders.AsPrefab(news.newsItem);
        main.AddComponent<Main>();

        MatchScreensStart.SetUp(main);
        PaymentScreensStart.SetUpMain(main);
        ScreensStart.SetUp(main.transform);
    }

    static T Add<T>(GameObject parent) where T : Component
    {
        return AddView<T>(parent, typeof(T).Name);
    }

    static T AddView<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// A sub view knows its view before it wakes, so no placeholder stands in for it.
    /// </summary>
    static T AddSubView<T>(View view, string name) where T : SubView
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.parent = view.transform;
        T sub = go.AddComponent<T>();
        sub.SubViewName = name;
        sub._parentView = view;
        go.SetActive(true);
        return sub;
    }

    static void Inside(GameObject popup, params Component[] parts)
    {
        foreach (Component part in parts)
            part.transform.SetParent(popup.transform, false);
    }

    static void Hide(params GameObject[] popups)
    {
        foreach (GameObject popup in popups)
            popup.SetActive(false);
    }
}
