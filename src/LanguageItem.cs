/*
 * Handles one entry of the language list. On enable it fills its flag and label from Util tables
 * indexed by lType. Hovering toggles a highlight object and the text color, and pressing switches
 * the language through LanguageMgr.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class LanguageItem : MonoBehaviour, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler
{
    public Image flagImg;
    public GameObject effImg;
    public Text languageTxt;
    LanguageMgr.LanguageType curType;
    enum state
    {
        Normal,
        Horver,
        Press,
        Disable,
    }
    public LanguageMgr.LanguageType lType;
    /// <summary>
    /// Index 0 is the idle text color and index 1 the hovered or pressed one, so at least two
    /// entries are needed.
    /// </summary>
    public Color[] textColor;

	public void SetData () 
    {
        // The integer value of lType indexes both Util.flags and Util.languages, so the enum order
        // must match both arrays.
        flagImg.sprite = Resources.Load("Texture/" + Util.flags[(int)lType], typeof(Sprite)) as Sprite;
        languageTxt.text = Util.languages[(int)lType];
        // OnPointerDown sends this copy, so a later change to lType has effect only after SetData
        // runs again, for example on re-enable.
        this.curType = lType;
        effImg.SetActive(false);
        languageTxt.color = textColor[0];
    }
	void OnEnable () 
    {
        SetData();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        effImg.SetActive(true);
        languageTxt.color = textColor[1];
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        effImg.SetActive(false);
        languageTxt.color = textColor[0];
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // The language switches on press, not on release or click.
        LanguageMgr.manager.SwitchLanguage(curType);

        languageTxt.color = textColor[1];
        effImg.SetActive(true);
    }
    public void OnPointerUp(PointerEventData eventData)
    {
    }
}
