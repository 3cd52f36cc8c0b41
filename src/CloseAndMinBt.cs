/*
 * Shows a background behind a window button on pointer enter, down and up, and hides it with no
 * sprite on enable and on exit. The `disabled` flag picks which sprite is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CloseAndMinBt : MonoBehaviour,IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler
{
    public Image buttonBgImg;
    /// <summary>
    /// This is read on every pointer event, so changing it shows at the next enter, down or up.
    /// </summary>
    public bool disabled = false;
    public Sprite normalSp;
    public Sprite disableSp;

    void OnEnable()
    {
        buttonBgImg.gameObject.SetActive(false);
        buttonBgImg.sprite = null;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        buttonBgImg.gameObject.SetActive(true);
        if (disabled)
        {
            buttonBgImg.sprite = disableSp;
        }
        else
        {
            buttonBgImg.sprite = normalSp;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        buttonBgImg.gameObject.SetActive(false);
        buttonBgImg.sprite = null;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        buttonBgImg.gameObject.SetActive(true);
        if (disabled)
        {
            buttonBgImg.sprite = disableSp;
            // Down and up while disabled also tint the background to 80% alpha white. Enter and
            // exit leave the color as it is.
            buttonBgImg.color = new Color(1, 1, 1, 0.8f);
        }
        else
        {
            buttonBgImg.sprite = normalSp;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        buttonBgImg.gameObject.SetActive(true);
        if (disabled)
        {
            buttonBgImg.sprite = disableSp;
            buttonBgImg.color = new Color(1, 1, 1, 0.8f);
        }
        else
        {
            buttonBgImg.sprite = normalSp;
        }
    }
}
