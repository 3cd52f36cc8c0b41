/*
 * Slider with two modes. In step mode, Reset sets a range and each PerformStep raises a target
 * that Update eases toward. In direct mode, SetDirectly sets the value and turns off Update.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarCustom : MonoBehaviour{

    public Slider inner;
    float min, max, current;
    float curFillAmount = 0.0f;
    bool isEnableUpdate = false;
    public Text statusText;

	private void Update()
	{
        if (!isEnableUpdate)
        {
            return;
        }

		// Below the target, the value grows by 0.001 per second, whatever the frame rate; at or
		// above it, the value snaps to the target. The text is rewritten every frame, replacing
		// ShowPatchState text.
		if (inner.value >= curFillAmount)
		{
			inner.value = curFillAmount;
		}
		else 
		{
            inner.value += 0.001f * Time.deltaTime;
        }
        statusText.text = "Updating " + (inner.value * 100).ToString("0.0") + "%";
    }

	public void ShowPatchState(string str)
	{
		statusText.text = str;
	}
	public void Reset(float min, float max)
    {
        statusText.text = string.Empty;
        statusText.gameObject.SetActive(true);
        this.min = min;
        this.max = max;
        current = min;
        curFillAmount = 0.0f;
        inner.value = 0;

    }

    /// <summary>
    /// Shows the previous target at once, then computes the next one. With Reset(0,4), the first
    /// step sets the slider to 0 and the target to 0.25; the fourth step reaches max and fills to
    /// 1.
    /// </summary>
    public void PerformStep()
    {
        isEnableUpdate = true;
        current += 1;
        if (current >= max)
        {
            curFillAmount = 1;
            inner.value = 1;
        }
        else
        {
            inner.value = curFillAmount;
            curFillAmount = Mathf.Clamp01((current - min) / (max - min));
        }

    }

    public float GetPrecent()
    {
        return inner.value;
    }

    public void SetDirectly(float pre)
    {
        isEnableUpdate = false;
        inner.value = Mathf.Clamp01(pre);
    }
}
