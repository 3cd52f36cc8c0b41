/*
 * A two-button prompt: ShowTipViewWithMsg sets the message, stores one callback per button,
 * localizes both labels and shows the object. A click hides the view, then runs that button's
 * callback if one was given.
 */
using UnityEngine;
using UnityEngine.UI;

public class TipView : MonoBehaviour
{
    public Text contentTxt;
    public Button leftBt;
    public Button rightBt;
    public Text leftBtTxt;
    public Text rightBtTxt;
    private Util.NoneParamFunction leftClick;
    private Util.NoneParamFunction rightClick;

    private bool inited = false;

	// Use this for initialization
	void Awake() {
        if (!inited)
        {
            Init();
        }
    }


    void Init() {
        leftBt.onClick.AddListener(this.OnLeftBtClick);
        rightBt.onClick.AddListener(this.OnRightBtClick);
        inited = true;
    }
	
	public void ShowTipViewWithMsg(string msg, Util.NoneParamFunction leftCallBack = null, Util.NoneParamFunction rightCallBack = null, string leftTxt = "Exit", string rightTxt = "Retry")
    {
        // Awake does not run while the object is inactive, so listeners may be attached here; the
        // flag stops Awake, triggered by SetActive(true), from adding them twice.
        if (!inited)
        {
            Init();
        }
        contentTxt.text = msg;
        leftClick = leftCallBack;
        rightClick = rightCallBack;
        leftBtTxt.text = LanguageMgr.manager.GetTextByKey(leftTxt);
        rightBtTxt.text = LanguageMgr.manager.GetTextByKey(rightTxt);
        this.gameObject.SetActive(true);
    }

    public void OnLeftBtClick()
    {
        // Hiding first lets the callback reopen the view with new content without being undone.
        this.gameObject.SetActive(false);
        if(leftClick != null) {
            leftClick();
        }
    }

    public void OnRightBtClick()
    {
        this.gameObject.SetActive(false);
        if (rightClick != null)
        {
            rightClick();
        }
    }
}
