// The launcher's scene, as Unity's player would load it: makes the GameObjects, adds the real
// components, sets every public field they read, then runs the stand-in player.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// Text colours in the order ButtonEff takes them (normal, hover, press, disable); each
    /// LanguageItem gets only the first two.
    /// </summary>
    static readonly Color normalColor = new Color(1, 1, 1, 1);
    static readonly Color hoverColor = new Color(0.75f, 1, 0.2f, 1);
    static readonly Color pressColor = new Color(0.5f, 0.8f, 0.1f, 1);
    static readonly Color disableColor = new Color(0.5f, 0.5f, 0.5f, 1);

    static void Main()
    {
        // Every object and field is set before Player.Run is called; nothing in Main adds to the
        // scene afterwards.
        Build();
        Player.Run();
        // As Unity's player does on quit: threads the scripts left running end with the process.
        Environment.Exit(0);
    }

    /// <summary>
    /// A null parent leaves the object at the top, as for the Canvas; active false starts it
    /// hidden, as languageView and tipView are.
    /// </summary>
    static GameObject Make(string name, Transform parent, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent);
        }
        go.SetActive(active);
        return go;
    }

    static T Make<T>(string name, Transform parent) where T : Component
    {
        return Make(name, parent).AddComponent<T>();
    }

    /// <summary>
    /// A sprite holding only a name; MakeButton names them after the button and the state, so
    /// startBtn gets startBtnNormal through startBtnDisable.
    /// </summary>
    static Sprite Art(string name)
    {
        return new Sprite { name = name };
    }

    /// <summary>
    /// Puts Button, ButtonEff and Image on one object, with four sprites and four text colours in
    /// the same state order and an empty buttonColors array. A child Text label is made only when
    /// labelName is given, so switchLanBtn has none.
    /// </summary>
    static Button MakeButton(string name, Transform parent, string labelName = null)
    {
        Button button = Make<Button>(name, parent);
        ButtonEff eff = button.gameObject.AddComponent<ButtonEff>();
        eff.buttonImg = button.gameObject.AddComponent<Image>();
        eff.buttonImgs = new[] { Art(name + "Normal"), Art(name + "Hover"), Art(name + "Press"), Art(name + "Disable") };
        eff.buttonColors = new Color[0];
        eff.buttonTextColors = new[] { normalColor, hoverColor, pressColor, disableColor };
        if (labelName != null)
        {
            eff.buttonText = Make<Text>(labelName, button.transform);
        }
        return button;
    }

    /// <summary>
    /// Gives the Text that MakeButton stored as the ButtonEff's label; meant for buttons made with
    /// a label name.
    /// </summary>
    static Text Label(Button button)
    {
        return button.GetComponent<ButtonEff>().buttonText;
    }

    /// <summary>
    /// For minBtn and closeBtn: a CloseAndMinBt instead of a ButtonEff, a background Image as a
    /// child, and two sprites.
    /// </summary>
    static Button MakeWindowButton(string name, Transform parent)
    {
        Button button = Make<Button>(name, parent);
        button.gameObject.AddComponent<Image>();
        CloseAndMinBt look = button.gameObject.AddComponent<CloseAndMinBt>();
        look.buttonBgImg = Make<Image>(name + "Bg", button.transform);
        look.normalSp = Art(name + "Hover");
        look.disableSp = Art(name + "Disabled");
        return button;
    }

    /// <summary>
    /// Builds one entry under parent, with its children named after the type, e.g. Chinese.flagImg,
    /// Chinese.effImg and Chinese.languageTxt, all wired into a LanguageItem with that type.
    /// </summary>
    static void MakeLanguageItem(LanguageMgr.LanguageType type, Transform parent)
    {
        string name = type.ToString();
        GameObject go = Make(name, parent);
        Image flagImg = Make<Image>(name + ".flagImg", go.transform);
        GameObject effImg = Make(name + ".effImg", go.transform);
        Text languageTxt = Make<Text>(name + ".languageTxt", go.transform);
        LanguageItem item = go.AddComponent<LanguageItem>();
        item.flagImg = flagImg;
        item.effImg = effImg;
        item.languageTxt = languageTxt;
        item.lType = type;
        item.textColor = new[] { normalColor, hoverColor };
    }

    static void Build()
    {
        GameObject canvas = Make("Canvas", null);
        Transform root = canvas.transform;

        GameObject mainViewGO = Make("mainView", root);
        Transform view = mainViewGO.transform;
        Text patchTipText = Make<Text>("patchTipText", view);
        Button bgBtn = Make<Button>("bgBtn", view);
        Button bottomBgBtn = Make<Button>("bottomBgBtn", view);

        // Starts hidden; the language switch button's ButtonEff holds it as blindView and its
        // Arrow as arrow, and MainView gets the same two objects.
        GameObject languageView = Make("languageView", view, false);
        Button switchLanBtn = MakeButton("switchLanBtn", view);
        Arrow arror = switchLanBtn.gameObject.AddComponent<Arrow>();
        arror.arrow = Make<Image>("arrow", switchLanBtn.transform);
        arror.normalUp = Art("normalUp");
        arror.hoverUp = Art("hoverUp");
        arror.normalDown = Art("normalDown");
        arror.hoverDown = Art("hoverDown");
        switchLanBtn.GetComponent<ButtonEff>().arrow = arror;
        switchLanBtn.GetComponent<ButtonEff>().blindView = languageView;
        Image languageFlagImg = Make<Image>("languageFlagImg", switchLanBtn.transform);
        Text curLanguageText = Make<Text>("curLanguageText", switchLanBtn.transform);
        // Entries are added as children in this order, Chinese then English.
        MakeLanguageItem(LanguageMgr.LanguageType.Chinese, languageView.transform);
        MakeLanguageItem(LanguageMgr.LanguageType.English, languageView.transform);

        Button minBtn = MakeWindowButton("minBtn", view);
        Button closeBtn = MakeWindowButton("closeBtn", view);
        // A bare GameObject with no Button or Image, which MainView receives as it is.
        GameObject closeBtn04 = Make("closeBtn04", view);

        GameObject patchBar = Make("patchBar", view);
        // The bar's slider and status text are its children; the same ProgressBarCustom is later
        // handed to LauncherCustom.
        ProgressBarCustom bar = patchBar.AddComponent<ProgressBarCustom>();
        bar.inner = Make<Slider>("patchSlider", patchBar.transform);
        bar.statusText = Make<Text>("statusText", patchBar.transform);

        Text speedAndLeftTimeText = Make<Text>("speedAndLeftTimeText", view);
        Slider downloadSlider = Make<Slider>("downloadSlider", view);
        Text curDownloadSizeRateText = Make<Text>("curDownloadSizeRateText", view);
        Button startBtn = MakeButton("startBtn", view, "startBtText");
        // Label texts are set here; installBtn's is left as made, and MainView holds that Text as
        // installBtText.
        Label(startBtn).text = "Continue";
        Button pauseBtn = MakeButton("pauseBtn", view, "pauseBtText");
        Label(pauseBtn).text = "Pause";
        Button installBtn = MakeButton("installBtn", view, "installBtText");
        GameObject loadingPanel = Make("loadingPanel", view);
        Text installText = Make<Text>("installText", view);
        Text installPreText = Make<Text>("installPreText", view);
        Text installTipText = Make<Text>("installTipText", view);

        // Hidden at start; its two buttons get labels so that TipView can be given their Text.
        GameObject tipViewGO = Make("tipView", root, false);
        Text contentTxt = Make<Text>("contentTxt", tipViewGO.transform);
        Button leftBt = MakeButton("leftBt", tipViewGO.transform, "leftBtTxt");
        Button rightBt = MakeButton("rightBt", tipViewGO.transform, "rightBtTxt");

        // The scripts, in the order Unity's scene wakes them.
        Make<LanguageMgr>("languageMgr", root);
        Make<NetworkController>("networkController", root);

        // MainView goes on the view object built above, so each field below points at something
        // already made.
        MainView mainView = mainViewGO.AddComponent<MainView>();
        mainView.patchTipText = patchTipText;
        mainView.bgBtn = bgBtn;
        mainView.bottomBgBtn = bottomBgBtn;
        mainView.switchLanBtn = switchLanBtn;
        mainView.arror = arror;
        mainView.languageFlagImg = languageFlagImg;
        mainView.languageView = languageView;
        mainView.curLanguageText = curLanguageText;
        mainView.minBtn = minBtn;
        mainView.installBtText = Label(installBtn);
        mainView.patchBar = patchBar;
        mainView.speedAndLeftTimeText = speedAndLeftTimeText;
        mainView.downloadSlider = downloadSlider;
        mainView.curDownloadSizeRateText = curDownloadSizeRateText;
        mainView.closeBtn = closeBtn;
        mainView.startBtn = startBtn;
        mainView.pauseBtn = pauseBtn;
        mainView.installBtn = installBtn;
        mainView.loadingPanel = loadingPanel;
        mainView.closeBtn04 = closeBtn04;
        // Handed over as a GameObject, unlike the other two install texts.
        mainView.installText = installText.gameObject;
        mainView.installPreText = installPreText;
        mainView.installTipText = installTipText;

        TipView tipView = tipViewGO.AddComponent<TipView>();
        tipView.contentTxt = contentTxt;
        tipView.leftBt = leftBt;
        tipView.rightBt = rightBt;
        tipView.leftBtTxt = Label(leftBt);
        tipView.rightBtTxt = Label(rightBt);
        // MainView reaches the tip view through this field.
        mainView.tipView = tipView;

        // Needs mainView and bar, both built above.
        LauncherCustom launcherCustom = Make<LauncherCustom>("launcherCustom", root);
        launcherCustom.mainView = mainView;
        launcherCustom.bar = bar;
        // The client lives beside the launcher, where DownloadLauncher installs it, and no builds
        // URL is ever configured for a repair.
        launcherCustom.InstallInLocalPath = true;
        launcherCustom.ActivateRepairer = false;

        // Made last, holding the LauncherCustom and MainView wired above.
        DownloadLauncher downloadLauncher = Make<DownloadLauncher>("downloadLauncher", root);
        downloadLauncher.launcherCustom = launcherCustom;
        downloadLauncher.mainView = mainView;
    }
}
