/*
 * Sets the fill amounts of two UI progress bars from a value out of divisor, which defaults to
 * 100, so 40 becomes 0.4. Tween times under 0.05 seconds set the fill at once; longer ones use
 * LeanTween to animate from the current fill to the target.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Progress : MonoBehaviour {
	[Header("Progress Bars")]
	public Image progressBarCurrent;
	public Image progressBarTotal;

	// Global
	public static Progress s;

	void Awake () {
		s = this;
	}

	public void SetTotalProgress (float progress, float tweenTime = 0.5f, bool cancel = false, float divisor = 100f) {
		if (tweenTime < 0.05f) {
			SetTotalProgFill(progress / divisor);
			return;
		}

		// The tween starts from the bar's current fill, so a call made during a running tween
		// continues from where that tween has reached.
		LeanTween.value(gameObject, SetTotalProgFill, progressBarTotal.fillAmount, progress / divisor, tweenTime);
	}
	public void SetCurrentProgress (float progress, float tweenTime = 0.1f, bool cancel = false, float divisor = 100f) {
		if (tweenTime < 0.05f) {
			SetProgFill(progress / divisor);
			return;
		}

		LeanTween.value(gameObject, SetProgFill, progressBarCurrent.fillAmount, progress / divisor, tweenTime);
	}

	void SetTotalProgFill (float f) {
		progressBarTotal.fillAmount = f;
	}
	void SetProgFill (float f) {
		progressBarCurrent.fillAmount = f;
	}
}
