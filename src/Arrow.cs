/*
 * Swaps the arrow image between an up and a down sprite pair, with languageViewShow choosing the
 * down pair. Enter, press and release show the hover sprite, and exit shows the normal one.
 * ButtonEff forwards its pointer events here.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 带有下拉菜单的按钮
/// </summary>
public class Arrow : MonoBehaviour {
	public Sprite normalUp;			//收起状态的假箭头(外观为向上的箭头)
	public Sprite hoverUp;
	public Sprite normalDown;
	public Sprite hoverDown;
	public Image arrow;
	public bool languageViewShow = false;


	/// <summary>
	/// 鼠标悬浮
	/// </summary>
	public void OnPointerEnter() {
		if (languageViewShow) {
			arrow.sprite = hoverDown;
		} else {
			arrow.sprite = hoverUp;
		}
	}

	public void OnPointerExit() {
		if (languageViewShow) {
			arrow.sprite = normalDown;
		} else {
			arrow.sprite = normalUp;
		}
	}

	public void OnPointerDown() {
		if (languageViewShow) {
			arrow.sprite = hoverDown;
		} else {
			arrow.sprite = hoverUp;
		}
	}

	public void OnPointerUp() {
		if (languageViewShow) {
			arrow.sprite = hoverDown;
		} else {
			arrow.sprite = hoverUp;
		}
	}
}
