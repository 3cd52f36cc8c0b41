/*
 * Drives the download-and-install window. Awake wires the buttons and a ChangeLanguageMsg
 * subscription, then publishes the saved language; Start makes the window borderless through Win32
 * calls. FreshView moves the controls between stages, while curState decides what the close
 * button, progress text and language changes do. Download progress comes in through
 * UpdateViewInfo, pause and resume go out as UserPauseMessage on Util.tinyMsgHub, and install
 * progress is eased in Update between PerformStep and InstallFinish.
 */
using UnityEngine;
using UnityEngine.UI;
using TinyMessenger;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using LitJson;
using System.Collections;

public class MainView : MonoBehaviour
{
    public Text patchTipText;
    string version = string.Empty;
    public Button bgBtn;
    public Button bottomBgBtn;
    public Button switchLanBtn;
    public Arrow arror;
    public Image languageFlagImg;
    public GameObject languageView;
    public Text curLanguageText;
    public Button minBtn;
    public Text installBtText;
    public GameObject patchBar;
    public Text speedAndLeftTimeText;
    public Slider downloadSlider;
    public Text curDownloadSizeRateText;
    public Button closeBtn;
    public Button startBtn;
    public Button pauseBtn;
    public Button installBtn;
    public GameObject loadingPanel;
    public GameObject closeBtn04;
    public GameObject installText;
    public Text installPreText;
    public Text installTipText;

    /// <summary>
    /// Written by SetState, the install button, ShowInstallView and FreshView(WaitInstall). Read by
    /// the close button, OnPauseBtnClick, OnLanguageChange, UpdateViewInfo and Reset.
    /// </summary>
    public DownloadState curState;
    public TipView tipView;
    /// <summary>
    /// Holds the token of the ChangeLanguageMsg subscription made in HandleMsg.
    /// </summary>
    List<TinyMessageSubscriptionToken> tokens;
    /// <summary>
    /// True while the language list is open. Toggled by switchLanBtn and cleared by
    /// CheckHideLanguageView and OnLanguageChange.
    /// </summary>
    bool languageViewActive;

	void Awake()
	{
        // HandleMsg must run first so that the subscription exists before the ChangeLanguageMsg
        // published at the end of Awake; otherwise this view would miss the startup language.
        HandleMsg();
        curState = DownloadState.None;
        FreshView(MainViewType.None);
        curDownloadSizeRateText.text = string.Empty;
        downloadSlider.value = 0.01f;
        speedAndLeftTimeText.text = "--:--:--";
        // Finds the saved language in Util.flags. If there is no match, index 0 is used; on
        // duplicates the last match wins. The index is cast to LanguageType, so the enum order
        // must follow Util.flags.
        int curIndex = 0;
        for (int i = 0; i < Util.flags.Length; i++)
        {
            if (Util.GetCurLanguage() == Util.flags[i])
            {
                curIndex = i;
            }
        }
        Util.tinyMsgHub.Publish(new ChangeLanguageMsg((LanguageMgr.LanguageType)curIndex));
	}

    void Start()
    {
        // Runs as a coroutine so the style change can wait 0.1 s after the window lookup.
        StartCoroutine("WindowWithoutFrame");
    }

    #region 接口定义

    /// <summary>
    /// Restores a paused download. Storing sliderValue in lastPrecent sets a floor that later
    /// UpdateViewInfo calls never move the slider below.
    /// </summary>
    public void InitPause(float sliderValue, long cur, long total)
    {
        FreshView(MainViewType.PauseDownload);
        downloadSlider.value = sliderValue;
        curDownloadSizeRateText.text = Util.GetFileLengthTipString(cur) + "/" + Util.GetFileLengthTipString(total);
        curDownloadSizeRateText.color = Color.white;
        lastPrecent = sliderValue;
    }

    public void InitVersion(string v)
    {
        version = v;
    }

    /// <summary>
    /// True hides the real close button and shows closeBtn04 in its place; false does the reverse.
    /// </summary>
    public void SetCloseBtnInteractable(bool disabled)
    {
        closeBtn04.SetActive(disabled);
        closeBtn.gameObject.SetActive(!disabled);
    }

    public void ShowLoadingView(bool v)
    {
        // Returns early when the panel is already in the requested state.
        if (loadingPanel.activeSelf == v)
        {
            return;
        }
        loadingPanel.SetActive(v);
    }

    #region 无边框化
    int winWidth, winHeight;
    int winPosX, winPosY;
    /// <summary>
    /// Win32 values for the window style index, the popup style, the minimize command and the show
    /// flag.
    /// </summary>
    const int GWL_STYLE = -16;
    const int SW_SHOWMINIMIZED = 2;
    const int WS_POPUP = 0x00800000;
    const uint SWP_SHOWWINDOW = 0x0040;

    [DllImport("user32.dll")]
    static extern bool SetWindowPos(System.IntPtr hWnd,
    int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll")]
    static extern IntPtr SetWindowLong(IntPtr hwnd, int _nIndex, int dwNewLong);

    [DllImport("user32.dll")]
    static extern bool ShowWindow(System.IntPtr hwnd, int nCmdShow);

    [DllImport("user32.dll")]
    static extern System.IntPtr GetForegroundWindow();

    /// <summary>
    /// Centers a 960x540 popup on the last entry of Screen.resolutions. For example, with 1920x1080
    /// the position is 1920/2 - 960/2 = 480 and 1080/2 - 540/2 = 270.
    /// </summary>
    IEnumerator WindowWithoutFrame()
    {
        winWidth = 960;
        winHeight = 540;
        int resCount = Screen.resolutions.Length;
        // Screen.resolutions must have at least one entry; the last one is taken as the screen
        // size.
        int resWidth = Screen.resolutions[resCount - 1].width;
        int resHeight = Screen.resolutions[resCount - 1].height;
        winPosX = resWidth / 2 - winWidth / 2;
        winPosY = resHeight / 2 - winHeight / 2;
        // The window is found by its title before the 0.1 s wait, and the same handle is used
        // after it.
        IntPtr hwnd = FindWindow(null, "LanveviaLauncher");
        yield return new WaitForSeconds(0.1f);
        // Setting the whole style to WS_POPUP drops the title bar and border. SetWindowPos then
        // applies the position and size, puts the window at the top and shows it.
        SetWindowLong(hwnd, GWL_STYLE, WS_POPUP);
        SetWindowPos(hwnd, 0, winPosX, winPosY, winWidth, winHeight, SWP_SHOWWINDOW);
    }

    [DllImport("User32.dll", EntryPoint = "FindWindow")]
    private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
    #endregion

    #endregion

    #region 事件处理
    /// <summary>
    /// Every button calls this first, so a click anywhere closes an open language list and resets
    /// the arrow and the switch button's hover effect.
    /// </summary>
    void CheckHideLanguageView()
    {
        if (languageViewActive)
        {
            languageView.SetActive(false);

            languageViewActive = false;
            arror.languageViewShow = false;
            switchLanBtn.GetComponent<ButtonEff>().OnExit();
        }
    }

    void HandleMsg()
    {
        bgBtn.onClick.AddListener(() =>
        {
            CheckHideLanguageView();
        });
        bottomBgBtn.onClick.AddListener(() =>
        {
            CheckHideLanguageView();
        });
        // Switches to the installing look: it swaps in closeBtn04, dims the close button and sets
        // curState to DownloadDecompress, which OnLanguageChange and Reset check. Only then does
        // it publish UserInstallMessage.
        installBtn.onClick.AddListener(() =>
        {
            CheckHideLanguageView();
            closeBtn04.SetActive(true);
            closeBtn.gameObject.SetActive(false);
            curDownloadSizeRateText.text = string.Empty;
            installPreText.text = "1%";
            installPreText.gameObject.SetActive(true);
            installText.SetActive(true);
            installText.GetComponent<Text>().text = "Lanvevia Version " + version + " Installing  ";
            installTipText.gameObject.SetActive(true);
            installTipText.text = LanguageMgr.manager.GetTextByKey("InstallTip");
            curState = DownloadState.DownloadDecompress;
            closeBtn.GetComponent<Image>().color = new Color(1, 1, 1, 0.4f);
            loadingPanel.SetActive(true);
            installBtn.gameObject.SetActive(false);
            Util.tinyMsgHub.Publish(new UserInstallMessage());
            speedAndLeftTimeText.gameObject.SetActive(false);
        });
        startBtn.onClick.AddListener(() =>
        {
            CheckHideLanguageView();
            speedAndLeftTimeText.gameObject.SetActive(true);
            OnContinueBtClick();
        });
        pauseBtn.onClick.AddListener(() =>
        {
            CheckHideLanguageView();
            speedAndLeftTimeText.gameObject.SetActive(false);
            OnPauseBtnClick();
        });
        minBtn.onClick.AddListener(() =>
        {
            CheckHideLanguageView();
            // Minimizes the foreground window, which is this one while its button is being
            // clicked.
            ShowWindow(GetForegroundWindow(), SW_SHOWMINIMIZED);
        });
        closeBtn.onClick.AddListener(() =>
        {
            CheckHideLanguageView();
            //弹出提示框
            if (curState == DownloadState.Downloading)
            {
                ShowTipView("ExitTip", () =>
                {
                    OnPauseBtnClick();
                    Application.Quit();
                }, () => { }, "Confirm", "Cancel");
            }
            else
            {
                ShowTipView("ExitTip2", () =>
                {
                    OnPauseBtnClick();
                    Application.Quit();
                }, () => { }, "Confirm", "Cancel");
            }
        });

        tokens = new List<TinyMessageSubscriptionToken>();
        // Any language change, including the startup one from Awake, closes the arrow's open state
        // before the view is updated.
        tokens.Add(Util.tinyMsgHub.Subscribe<ChangeLanguageMsg>((data) =>
        {
            arror.languageViewShow = false;
            arror.OnPointerExit();
            OnLanguageChange(data.languageType);
        }));
        switchLanBtn.onClick.AddListener(() =>
        {
            // Toggles the list and keeps the arrow in step with it.
            languageViewActive = !languageViewActive;
            arror.languageViewShow = languageViewActive;
            languageView.SetActive(languageViewActive);
            arror.OnPointerUp();
        });
    }


    /// <summary>
    /// Shows the localized text for tipKey in tipView with the two callbacks. The Restart key first
    /// resets the window to MainViewType.None. Button labels default to Exit and Retry.
    /// </summary>
    public void ShowTipView(string tipKey, Util.NoneParamFunction leftBtAction, Util.NoneParamFunction rightBtAction, string leftBtTxt = "Exit", string rightBtTxt = "Retry")
    {
        if (tipKey == "Restart")
        {
            FreshView(MainViewType.None);
        }
        tipView.ShowTipViewWithMsg(LanguageMgr.manager.GetTextByKey(tipKey), leftBtAction, rightBtAction, leftBtTxt, rightBtTxt);
    }
    public void ShowPauseBtn()
    {
        pauseBtn.gameObject.SetActive(true);
        startBtn.gameObject.SetActive(false);
    }

    //语言切换
    void OnLanguageChange(LanguageMgr.LanguageType lType)
    {
        // Uses the same flag and name tables, indexed by enum value, as LanguageItem.
        languageFlagImg.sprite = Resources.Load("Texture/" + Util.flags[(int)lType], typeof(Sprite)) as Sprite;
        curLanguageText.text = Util.languages[(int)lType];
        installBtText.text = LanguageMgr.manager.GetTextByKey("Install");
        // During install, reapplies the install tip in the new language and keeps the speed text
        // hidden.
        if (curState == DownloadState.DownloadDecompress)
        {
            installTipText.gameObject.SetActive(true);
            installTipText.text = LanguageMgr.manager.GetTextByKey("InstallTip");
            speedAndLeftTimeText.gameObject.SetActive(false);
        }
        // Saves the choice as the flag name, which Awake matches against Util.flags on the next
        // start.
        Util.SetCurLanguage(Util.flags[(int)lType]);
        languageView.SetActive(false);
        languageViewActive = false;
        arror.languageViewShow = false;
    }

    public void OnPauseBtnClick()
    {
        // Ignored unless curState is Downloading, so quitting from any other state publishes no
        // pause message.
        if (curState != DownloadState.Downloading)
        {
            return;
        }
        Util.tinyMsgHub.Publish(new UserPauseMessage(true));
        FreshView(MainViewType.PauseDownload);

    }

    public void OnContinueBtClick()
    {
        // Unlike pause, resume does not check curState.
        Util.tinyMsgHub.Publish(new UserPauseMessage(false));
        FreshView(MainViewType.StartDownload);
    }

    /// <summary>
    /// Clears the progress floor and stops the install animation before showing the install button.
    /// </summary>
    public void ShowInstallView()
    {
        lastPrecent = 0;
        isEnableUpdate = false;
        curState = DownloadState.None;
        installTipText.text = LanguageMgr.manager.GetTextByKey("InstallTip");
        curDownloadSizeRateText.text = string.Empty;
        FreshView(MainViewType.WaitInstall);
    }
    /// <summary>
    /// Counts consecutive progress reports with zero speed.
    /// </summary>
    int zeroSpeedTime;
    long curFileSize;
    long totalFileSize;
    /// <summary>
    /// Applies one progress report. The slider never drops below lastPrecent: with lastPrecent 0.4
    /// and sliderValue 0.3 it stays at 0.4, and the size text is left unchanged until sliderValue
    /// reaches 0.4.
    /// </summary>
    public void UpdateViewInfo(float sliderValue, string speedAndTime, long cur, long total, int speed)
    {
        curFileSize = cur;
        totalFileSize = total;
        // Rich text shows the current size in green and the total in white.
        string sizeText = "<color=#C0FF35>" + Util.GetFileLengthTipString(cur) + "</color><color=#FFFFFF>/" + Util.GetFileLengthTipString(total) + "</color>";
        speedAndLeftTimeText.text = speedAndTime;
        downloadSlider.value = sliderValue > lastPrecent ? sliderValue : lastPrecent;
        if (lastPrecent > 0)
        {
            if (sliderValue >= lastPrecent)
            {
                curDownloadSizeRateText.text = sizeText;
            }
        }
        else
        {
            // With no resume floor set, the StartUpdater state adds an updating label with the
            // version in front of the sizes.
            if (curState == DownloadState.StartUpdater)
            {
                curDownloadSizeRateText.text = "Lanvevia Version " + version + " Updating  " + sizeText;
            }
            else
            {
                curDownloadSizeRateText.text = sizeText;
            }
        }
        // The 31st zero-speed report in a row pauses and shows the BadNet prompt, where Exit quits
        // and Retry resumes. Any nonzero speed resets the count.
        if (speed == 0)
        {
            zeroSpeedTime++;
            if (zeroSpeedTime > 30)
            {
                speedAndLeftTimeText.text = "--:--:--";
                UnityEngine.Debug.Log("download speed is 0,tip bad net");
                OnPauseBtnClick();
                ShowTipView("BadNet", () =>
                {
                    Application.Quit();
                }, () =>
                {
                    OnContinueBtClick();
                }, "Exit", "Retry");
            }
        }
        else
        {
            zeroSpeedTime = 0;
        }
    }
    public void SetState(DownloadState s)
    {
        curState = s;
    }

    #endregion
    #region 动效

    #region 进度条
    /// <summary>
    /// Fields for the install progress animation that Update runs.
    /// </summary>
    float addValue = 0.0001f;
    float max;
    bool installFinish;
    bool lastCal;

    float curFillAmount;

    bool isEnableUpdate;
    float lastPrecent;
    /// <summary>
    /// Runs only between PerformStep and InstallFinish. Before finish, each frame adds (max -
    /// fill)/600000, which slows as fill nears max; with max 100 and fill 0 that is about 0.000167
    /// per frame. InstallFinish clears isEnableUpdate, so the finished branch runs only if
    /// PerformStep is called again.
    /// </summary>
    void Update()
    {
        if (!isEnableUpdate)
        {
            return;
        }
        if (!installFinish)
        {
            addValue = (max - curFillAmount) / 600000;
        }
        else
        {
            if (!lastCal)
            {
                // Fixed once: one tenth of the remaining gap is reused every frame, so max is
                // reached in about ten frames.
                addValue = (max - curFillAmount) / 10f;
                lastCal = true;
            }

        }
        // Capped at 1 here, so a max above 1 affects only the step size.
        downloadSlider.value = curFillAmount + addValue > 1 ? 1 : curFillAmount + addValue;
        curFillAmount = downloadSlider.value;
        installText.GetComponent<Text>().text = "Lanvevia Version " + version + " Installing  ";
        // The percentage is truncated, so 0.257 shows as 25%.
        installPreText.text = ((int)(downloadSlider.value * 100)).ToString() + "%";
    }

    /// <summary>
    /// Sets the target the animation eases toward and restarts the bar at 0. The install tip is
    /// shown again only while DownloadDecompress.
    /// </summary>
    public void Reset(float max = 100.0f)
    {
        this.max = max;
        curFillAmount = 0f;
        downloadSlider.value = 0f;
        downloadSlider.gameObject.SetActive(true);
        if (curState == DownloadState.DownloadDecompress)
        {
            installTipText.gameObject.SetActive(true);
        }
        loadingPanel.SetActive(true);
        speedAndLeftTimeText.text = string.Empty;
    }

    /// <summary>
    /// Only starts the per-frame animation in Update.
    /// </summary>
    public void PerformStep()
    {
        isEnableUpdate = true;
    }

    public void InstallFinish()
    {
        isEnableUpdate = false;
        lastCal = false;
        installFinish = true;
    }


    /// <summary>
    /// Strings over 100 characters are cut to 90 and given "...", making 93; shorter ones are shown
    /// as they are.
    /// </summary>
    public void ShowPatchTip(string str)
    {
        if (str.Length > 100)
        {
            UnityEngine.Debug.Log("剪裁前：" + str.Length);
            str = str.Substring(0, 90);
            str += "...";
            UnityEngine.Debug.Log("剪裁后：" + str.Length);
        }
        patchTipText.text = str;


    }


    #endregion
    #region 界面
    /// <summary>
    /// Each case sets only the controls it lists, and every other control keeps its state from the
    /// previous view.
    /// </summary>
    public void FreshView(MainViewType vType)
    {
        UnityEngine.Debug.Log("FreshView----: " + vType);
        switch (vType)
        {
            case MainViewType.None:
                {
                    patchTipText.text = string.Empty;
                    languageView.SetActive(false);
                    closeBtn.gameObject.SetActive(true);
                    patchBar.SetActive(false);
                    speedAndLeftTimeText.text = string.Empty;
                    downloadSlider.gameObject.SetActive(false);
                    curDownloadSizeRateText.gameObject.SetActive(false);
                    startBtn.gameObject.SetActive(false);
                    pauseBtn.gameObject.SetActive(false);
                    installBtn.gameObject.SetActive(false);
                    loadingPanel.SetActive(false);
                    closeBtn04.SetActive(false);
                    installTipText.gameObject.SetActive(false);
                }
                break;
            case MainViewType.PauseDownload:
                {
                    installBtn.gameObject.SetActive(false);
                    loadingPanel.SetActive(true);
                    pauseBtn.gameObject.SetActive(false);
                    startBtn.gameObject.SetActive(true);
                    curDownloadSizeRateText.gameObject.SetActive(true);
                    curDownloadSizeRateText.color = Color.white;
                    // Sizes come from the last UpdateViewInfo call.
                    curDownloadSizeRateText.text = Util.GetFileLengthTipString(curFileSize) + "/" + Util.GetFileLengthTipString(totalFileSize);
                    speedAndLeftTimeText.text = string.Empty;
                    downloadSlider.gameObject.SetActive(true);
                    installText.SetActive(false);
                    installPreText.gameObject.SetActive(false);
                }
                break;
            case MainViewType.StartDownload:
                {
                    speedAndLeftTimeText.text = string.Empty;
                    installBtn.gameObject.SetActive(false);
                    pauseBtn.gameObject.SetActive(true);
                    startBtn.gameObject.SetActive(false);
                    curDownloadSizeRateText.gameObject.SetActive(true);
                    downloadSlider.gameObject.SetActive(true);
                    installText.SetActive(false);
                    installPreText.gameObject.SetActive(false);
                }
                break;
            // Resets the same progress state as ShowInstallView and brings back the real close
            // button.
            case MainViewType.WaitInstall:
                installBtText.text = LanguageMgr.manager.GetTextByKey("Install");
                closeBtn04.SetActive(false);
                closeBtn.gameObject.SetActive(true);
                lastPrecent = 0;
                isEnableUpdate = false;
                curState = DownloadState.None;
                speedAndLeftTimeText.text = string.Empty;
                curDownloadSizeRateText.text = string.Empty;
                startBtn.gameObject.SetActive(false);
                pauseBtn.gameObject.SetActive(false);
                installBtn.gameObject.SetActive(true);
                downloadSlider.gameObject.SetActive(false);
                installTipText.gameObject.SetActive(false);
                break;
            case MainViewType.Installing:
                closeBtn04.SetActive(true);
                closeBtn.gameObject.SetActive(false);
                installTipText.gameObject.SetActive(true);
                installTipText.text = LanguageMgr.manager.GetTextByKey("InstallTip");
                break;
            case MainViewType.Patch:
                {
                    patchTipText.text = string.Empty;
                    curDownloadSizeRateText.gameObject.SetActive(true);
                    downloadSlider.gameObject.SetActive(false);
                    patchBar.SetActive(true);
                    lastPrecent = 0;
                    installPreText.gameObject.SetActive(false);
                    installText.SetActive(false);
                    installTipText.gameObject.SetActive(false);
                    speedAndLeftTimeText.text = string.Empty;
                    // Moves the size text's lower-left offset for the patch layout.
                    curDownloadSizeRateText.GetComponent<RectTransform>().offsetMin = new Vector2(229, 39);
                    loadingPanel.SetActive(true);
                    pauseBtn.gameObject.SetActive(false);
                    startBtn.gameObject.SetActive(false);
                }
                break;
            case MainViewType.PatchFinish:
                // Patch finish resets the window to the same state as None.
                FreshView(MainViewType.None);
                break;
        }
    }
    #endregion
    #endregion
}
