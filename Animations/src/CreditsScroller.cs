/*
 * Runs the credits as a state machine in Update: the background fades in, the title holds for one
 * frame, the content scrolls up until the content plus one view height has passed, then everything
 * fades out. RecalculateTitleCardPushY measures the layout at the end of fade-in and sets the
 * thresholds the scroll step uses, and ForceEnd skips to the finish. When opened from the menu it
 * raises the menu credit events and deactivates at the end; otherwise it destroys itself.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CreditsScroller : MonoBehaviour
{
	private enum CreditStates
	{
		fadeIn,
		holdOnTitle,
		Scrolling,
		fadeOut
	}

	public CanvasGroup backgroundCanvasGroup;

	public RectTransform titleCardRectTransform;

	public RectTransform endCardRectTransform;

	public RectTransform scrollingContentRectTransform;

	public float scrollSpeed = 200f;

	public float fadeInDeltaMultiplier = 1f;

	public float fadeInMoreDeltaMultiplier = 0.1f;

	public float fadeOutDeltaMultiplier = 1f;

	/// <summary>
	/// These thresholds are overwritten by RecalculateTitleCardPushY when fade-in completes.
	/// </summary>
	private float _startPushingTitleCardAtY = 193f;

	private float _scrollFinishedY = 193f;

	private float _scrollEndReachedScreenBottomY = 193f;

	private float _endDropOffset = 193f;
	public AnimationCurve titlePickupCurve;
	private float _currentFadeInTime;

	private float _currentAlpha;

	private float currentY;

	private CreditStates creditState;

	private Vector3 tempVector;

	private bool skipping;

	public UnityEvent OnCreditsReachedEnd;

	public UnityEvent OnCreditsClosed;

	private bool wasOpenedFromMenu;

	private void Start()
	{
		Reset();
	}

	private void OnEnable()
	{
		Reset();
		Events.gameStateChanged += GameStateChanged;
		// Start runs after the first OnEnable, so the Reset it calls sees this value.
		wasOpenedFromMenu = GameState.Is(GameState.Menu);
	}

	private void OnDisable()
	{
		Events.gameStateChanged -= GameStateChanged;
	}

	private void GameStateChanged()
	{
	}

	private void Reset()
	{
		currentY = 0f;
		tempVector = Vector3.zero;
		titleCardRectTransform.anchoredPosition = tempVector;
		scrollingContentRectTransform.anchoredPosition = tempVector;
		endCardRectTransform.anchoredPosition = Vector2.down * 2000f;
		backgroundCanvasGroup.alpha = 0f;
		creditState = CreditStates.fadeIn;
		skipping = false;
		if (wasOpenedFromMenu)
		{
			Events.menuCreditsStarted?.Invoke();
		}
	}

	private void Update()
	{
		switch (creditState)
		{
		case CreditStates.fadeIn:

			_currentAlpha += Time.deltaTime * fadeInDeltaMultiplier;
			if (_currentAlpha >= 1)
			{
				_currentAlpha = 1f;
				RecalculateTitleCardPushY();

				if (skipping)
				{
					creditState = CreditStates.fadeOut;
				}
				else
				{
					creditState = CreditStates.holdOnTitle;

				}
			}

			backgroundCanvasGroup.alpha = _currentAlpha;

			break;
		case CreditStates.holdOnTitle:
		
			creditState = CreditStates.Scrolling;
			break;
		case CreditStates.Scrolling:
        
			float scrollSpeedToUse = scrollSpeed;

			float fadeInMoreDeltaMultiplierToUse = fadeInMoreDeltaMultiplier;

			if (wasOpenedFromMenu)
			{
				// From the menu, any held touch, mouse button, key or Rewired button makes
				// scrolling ten times faster.
				bool buttonPressed = ((Input.touchCount > 0 || Input.GetMouseButton(0)) || Input.anyKey || (Rewired.ReInput.isReady && Globals.rewired.GetAnyButtonDown()));


                if (buttonPressed)
				{
					scrollSpeedToUse *= 10f;

                    fadeInMoreDeltaMultiplierToUse *= 10f;

				}
			}
			float yDif = _scrollFinishedY - currentY;

			// Within 100 units of the end, speed is scaled by t(2-t) with t = distance/100,
			// floored at 0.1 so the end is still reached; with 50 units left the factor is 0.75.
			if (yDif < 100f)
			{
				yDif *= 0.01f;
				yDif = -1f * yDif * (yDif - 2f);

				currentY += scrollSpeedToUse * Time.deltaTime * Mathf.Max(0.1f, yDif);
			}
			else
			{
				currentY += scrollSpeedToUse * Time.deltaTime;

			}
			if (currentY > _scrollFinishedY)
			{
				currentY = _scrollFinishedY;
				creditState = CreditStates.fadeOut;

				OnCreditsReachedEnd.Invoke();

				if (wasOpenedFromMenu)
				{
					Events.menuCreditsFinished?.Invoke();
				}
			}
			tempVector.y = currentY;
			scrollingContentRectTransform.anchoredPosition = tempVector;
			if (currentY < _scrollEndReachedScreenBottomY)
			{
				// Near the push point the title card's y is currentY minus that point plus 100
				// times the curve value; with push point 500 and currentY 450, the curve is
				// sampled at 0.5.
				if (currentY > _startPushingTitleCardAtY - 100f)
				{
					float timeLeftUntilPush = _startPushingTitleCardAtY - currentY;

					float lerpT = 0f;

					if (timeLeftUntilPush < 100f && timeLeftUntilPush > 0)
					{
						lerpT = titlePickupCurve.Evaluate(1f-(timeLeftUntilPush * 0.01f));
					}

					tempVector.y -= _startPushingTitleCardAtY - 100f * lerpT;

					titleCardRectTransform.anchoredPosition = tempVector;
				}
			}
			else
			{
				// The end card rises with the content and reaches y 0 when currentY hits the
				// finish value.
				tempVector.y -= _endDropOffset;
				endCardRectTransform.anchoredPosition = tempVector;

			}
			break;
		case CreditStates.fadeOut:
			// Fade-out pauses while the simulator is loading.
			if (!Globals.simulator.progress.loading)
			{
				_currentAlpha -= Time.deltaTime * fadeOutDeltaMultiplier;
				if (_currentAlpha <= 0)
				{
					_currentAlpha = 0f;

					OnCreditsClosed.Invoke();

					if (wasOpenedFromMenu)
					{
						gameObject.SetActive(false);
					}
					else
					{
						Destroy(gameObject);
					}

				}


				backgroundCanvasGroup.alpha = _currentAlpha;
			}
			break;
		}
	}

	private void RecalculateTitleCardPushY()
	{
		// The push point is the title card's negated y less half its height; finish is the content
		// height plus this view's height, e.g. 3000 + 1080 = 4080.
		_startPushingTitleCardAtY = titleCardRectTransform.localPosition.y * -1f - titleCardRectTransform.rect.height * 0.5f;
		_scrollEndReachedScreenBottomY = scrollingContentRectTransform.rect.height;
		_scrollFinishedY = _scrollEndReachedScreenBottomY + (transform as RectTransform).rect.height;
		_endDropOffset = _scrollFinishedY;

	}

	public void ForceEnd()
	{
		currentY = _scrollFinishedY;
		skipping = true;
		// During fade-in only the skip flag acts, sending fade-in straight to fade-out; otherwise
		// the title takes its final offset, and the next scroll step passes the finish and raises
		// the end events.
		if (creditState != CreditStates.fadeIn)
		{
			tempVector.y = _scrollFinishedY - _startPushingTitleCardAtY;
			titleCardRectTransform.anchoredPosition = tempVector;
		}
	}
}
