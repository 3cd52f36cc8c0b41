/*
 * Gives a UI button a normal, hover and pressed look on Unity pointer events by swapping its
 * sprite, image color and text color and by toggling a pair of normal and hover objects. Each
 * event is then forwarded to an optional Arrow. While blindView is active, exit and release leave
 * the current look in place, so the button stays highlighted. Enable and disable reset the object
 * pair, and Update shows the normal object again whenever both end up hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class ButtonEff : MonoBehaviour, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler {

	/// <summary>
	/// The numeric values index buttonImgs, buttonColors and buttonTextColors, so any non-empty
	/// array needs an entry at every index a handler reads: 0 for normal, 1 for hover and 2 for
	/// press.
	/// </summary>
	private enum state : int {
		Normal = 0,
		Horver,
		Press,
		Disable
	}

	public Image buttonImg;
	public Sprite[] buttonImgs;

	public GameObject hoverGO;
	public GameObject normalGO;

	public Text buttonText;
	public Color[] buttonTextColors;
	public Color[] buttonColors;

	public GameObject blindView;

	public Arrow arrow;

	private void OnEnable() {
		if (buttonImgs.Length > 0) {
			buttonImg.sprite = buttonImgs[(int)state.Normal];
		}

		if (buttonColors.Length > 0) {
			buttonImg.color = buttonColors[(int)state.Normal];
		}

		if (buttonText != null) {
			buttonText.color = buttonTextColors[(int)state.Normal];
		}
		
		if (normalGO != null) {
			normalGO.SetActive(true);
		}

		if (hoverGO != null) {
			hoverGO.SetActive(false);
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (buttonImgs.Length > 0) {
			buttonImg.sprite = buttonImgs[(int)state.Horver];
		}

		if (buttonColors.Length > 0) {
			buttonImg.color = buttonColors[(int)state.Horver];
		}

		if (buttonText != null) {
			buttonText.color = buttonTextColors[(int)state.Horver];
		}

		if (normalGO != null) {
			normalGO.SetActive(false);
		}

		if (hoverGO != null) {
			hoverGO.SetActive(true);
		}

		if (arrow != null) {
			arrow.OnPointerEnter();
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		OnExit();
	}

	public void OnExit() {
		// Returning early keeps the hover or press look while blindView is shown, and it also
		// skips the Arrow call.
		if (blindView != null && blindView.activeSelf) {
			return;
		}

		if (buttonText != null) {
			buttonText.color = buttonTextColors[(int)state.Normal];
		}

		if (buttonImgs.Length > 0) {
			buttonImg.sprite = buttonImgs[(int)state.Normal];
		}

		if (buttonColors.Length > 0) {
			buttonImg.color = buttonColors[(int)state.Normal];
		}

		if (normalGO != null) {
			normalGO.SetActive(true);
		}

		if (hoverGO != null) {
			hoverGO.SetActive(false);
		}

		if (arrow != null) {
			arrow.OnPointerExit();
		}
	}
	public void OnPointerDown(PointerEventData eventData)
	{
		if (buttonText != null) {
			buttonText.color = buttonTextColors[(int)state.Press];
		}

		if (buttonImgs.Length > 0) {
			buttonImg.sprite = buttonImgs[(int)state.Press];
		}

		if (buttonColors.Length > 0) {
			buttonImg.color = buttonColors[(int)state.Press];
		}

		if (normalGO != null) {
			normalGO.SetActive(false);
		}

		if (hoverGO != null) {
			hoverGO.SetActive(true);
		}

		if (arrow != null) {
			arrow.OnPointerDown();
		}
	}
	public void OnPointerUp(PointerEventData eventData)
	{
		// This is the same blindView guard as OnExit: a release while the view is open keeps the
		// pressed look instead of going back to hover.
		if (blindView != null && blindView.activeSelf) {
			return;
		}

		if (buttonText != null) {
			buttonText.color = buttonTextColors[(int)state.Horver];
		}

		if (buttonColors.Length > 0) {
			buttonImg.color = buttonColors[(int)state.Horver];
		}

		if (normalGO != null) {
			normalGO.SetActive(false);
		}

		if (hoverGO != null) {
			hoverGO.SetActive(true);
		}

		if (buttonImgs.Length > 0) {
			buttonImg.sprite = buttonImgs[(int)state.Horver];
		}

		if (arrow != null) {
			arrow.OnPointerUp();
		}
	}

	/// <summary>
	/// Hides both objects; OnEnable shows the normal one again when the button comes back.
	/// </summary>
	private void OnDisable() {
		if (normalGO != null) {
			normalGO.SetActive(false);
		}
		if (hoverGO != null) {
			hoverGO.SetActive(false);
		}
	}

	private void Update() {
		// Whenever something leaves both objects hidden, the next frame shows the normal object
		// again.
		if (normalGO != null && hoverGO != null && !hoverGO.activeSelf && !normalGO.activeSelf) {
			normalGO.SetActive(true);
			hoverGO.SetActive(false);
		}
	}
}
