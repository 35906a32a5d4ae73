/*
 * A Unity view that sends taps from four buttons through one click handler, publishes
 * MessageBroker events, and renders the score, boost, evolve and ad-boost widgets with DOTween.
 * Outside code drives it through its public methods. RenderEvolution arms the evolve button. The
 * next evolve tap publishes the evolution and reset events and locks the button until
 * RefreshCharacter has built the next character. The character, the score bounce tween and the
 * disposable set are shared between methods, so ShakeCharacter and Transmute need RefreshCharacter
 * to have run first, and Transmute needs the view to be enabled.
 */
using DG.Tweening;
using DG.Tweening.Core;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;
using Spine.Unity;

public class GameView : MonoBehaviour
{
    [Header("SCREEN")]
    public Button btnClickArea;
    [Space]
    public Image imgTopBar;
    public Text txtScore;
    [Space]
    public Image imgBotBoostRight;
    public Image imgBotBoostLeft;
    public Text txtBoost;
    public Button btnEvolution;
    public Image imgBoostBackground;
    public RectTransform rectScore;
    [Space]
    public GameObject btnAdBoost;
    public Text txtAdBoost;
    public RectTransform rectAdBoost;
    public Image imgBoostAd;
    [Space]
    public Button btnReborn;
    public Button btnShare;
    [Space]
    [Header("CHARACTER")]
    public Transform characterContainer;
    public SkeletonAnimation animationDNA_1;
    public SkeletonAnimation animationDNA_2;
    private const string ANIM_01 = "animation_dnka_1";
    private GameObject character;
    public Transform sparkingMonkeyParent;
    [Space]
    private Color colorX1;
    private Color colorX2;
    private Color colorX3;
    private Color colorX4;
    private Color colorX5;
    private Color colorBgX1;
    private Color colorBgX2;
    private Color colorBgX3;
    private Color colorBgX4;
    private Color colorBgX5;
    private string shareCharacterName;
    /// <summary>
    /// The running hide timer, kept so that ShowShare can stop it before starting a new one.
    /// </summary>
    private Coroutine hideShare;

    /// <summary>
    /// Set by RenderEvolution and cleared by the next evolve tap; it chooses which branch of
    /// OnClick runs.
    /// </summary>
    private bool isEvolution;
    /// <summary>
    /// The bounce loop built in RenderEvolution; OnClick and Hide kill it.
    /// </summary>
    private Tweener scoreTween;
    /// <summary>
    /// Written by ChangeAnimationSpeedDNA as 0.025 times the speed, so the default 0.01 holds only
    /// until the first call.
    /// </summary>
    private float dnaVelocity = 0.01f;
    private float clickTime;

    /// <summary>
    /// A new set is made on each enable and disposed on disable, so Transmute subscriptions end
    /// when the view is disabled.
    /// </summary>
    private CompositeDisposable disposable;

    void Start()
    {
        // Each listener passes its own button's instance ID, and OnClick works out the source by
        // comparing IDs.
        btnClickArea.onClick.AddListener(() => OnClick(btnClickArea.GetInstanceID()));
        btnEvolution.onClick.AddListener(() => OnClick(btnEvolution.GetInstanceID()));
        btnReborn.onClick.AddListener(() => OnClick(btnReborn.GetInstanceID()));
        btnShare.onClick.AddListener(() => OnClick(btnShare.GetInstanceID()));
        // The reborn and share buttons start hidden until ShowReborn or ShowShare is called.
        btnReborn.gameObject.SetActive(false);
        btnShare.gameObject.SetActive(false);
        isEvolution = false;
        shareCharacterName = string.Empty;
        clickTime = 0f;

		colorX1 = BGColor.HexToColor("13EFAEFF");
        colorX2 = BGColor.HexToColor("a00aee");
		colorX3 = BGColor.HexToColor("ee0a80");
        colorX4 = BGColor.HexToColor("00C9DBFF");
        colorX5 = BGColor.HexToColor("4F2DB7FF");

        colorBgX1 = BGColor.HexToColor("13EFAEFF", 125);
        colorBgX2 = BGColor.HexToColor("a00aee", 125);
        colorBgX3 = BGColor.HexToColor("ee0a80", 165);
        colorBgX4 = BGColor.HexToColor("00C9DBFF", 165);
        colorBgX5 = BGColor.HexToColor("4F2DB7FF", 165);

        AudioService.Instance.MusicSwitchScene("Leveling");
    }
    void OnEnable()
    {
        disposable = new CompositeDisposable();
    }
    void OnDisable()
    {
        disposable.Dispose();
    }
    /// <summary>
    /// Compares the ID with each button in turn; an ID that matches none of them does nothing.
    /// </summary>
    void OnClick(int buttonId)
    {
        if (buttonId == btnClickArea.GetInstanceID())
        {
            // A tap on the open area only sets clickTime to 2; it publishes nothing.
            clickTime = 2f;
        }
        else if (buttonId == btnEvolution.GetInstanceID())
        {
            // The evolve button has two roles: once RenderEvolution has set isEvolution it
            // triggers the transmute and score reset, otherwise it counts as a tap through
            // EVENT_CLICK_EVOLUTION.
            if (isEvolution)
            {
                isEvolution = false;
                if (AudioService.Instance.GetSoundStatus())
                {
                    FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/FX EVOLVE", Vector3.zero);
                }
                // The bounce must be killed before the fixed 344 by 344 size is set, or the
                // running loop would keep overwriting sizeDelta.
                scoreTween.Kill();
                rectScore.sizeDelta = new Vector2(344, 344);
                // The evolution event is published before the score reset, so listeners see them
                // in that order.
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_CLICK_EVOLUTION));
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_RESET_SCORE));

                // Disabled until the next creature is shown, so a double tap cannot evolve twice.
                btnEvolution.interactable = false;
                btnEvolution.GetComponent<Image>().raycastTarget = false;
            }
            else
            {
                // An unarmed tap publishes the same evolution event but no score reset, and it
                // also sets clickTime like the open area.
                AudioService.Instance.PlayClick();
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_CLICK_EVOLUTION));
                clickTime = 2f;
            }
        }
        else if (buttonId == btnReborn.GetInstanceID())
        {
            AudioService.Instance.PlayButton();
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_CLICK_REBORN));
        }
        else if (buttonId == btnShare.GetInstanceID())
        {
            AudioService.Instance.PlayButton();
            FacebookManager.Instance.FeedShare();
        }
    }
    public void ShakeCharacter()
    {
        // Shakes the anchor for 0.1 s with strength 20 and vibrato 50, starting from a zero
        // offset; character must already exist.
        character.GetComponent<RectTransform>().DOShakeAnchorPos(0.1f, 20f, 50).ChangeStartValue(Vector3.zero);
    }
    public void RefreshCharacter(GameObject characterObj)
    {
        StartCoroutine(RefreshCharacterCoroutine(characterObj));
    }
    public void ShowShare(string characterName)
    {
        btnShare.gameObject.SetActive(true);
        shareCharacterName = characterName;
        // Each call restarts the timer, so the button stays 10 s after the latest call.
        if (hideShare != null)
        {
            StopCoroutine(hideShare);
        }
        hideShare = StartCoroutine(HideShareCoroutine());
    }

    private IEnumerator HideShareCoroutine()
    {
        yield return new WaitForSeconds(10);
        btnShare.gameObject.SetActive(false);
    }

    private IEnumerator RefreshCharacterCoroutine(GameObject characterObj)
    {
        // The swap waits for the end of the frame, then destroys the old character and parents the
        // new copy with worldPositionStays false, so the copy keeps its prefab's local layout.
        yield return new WaitForEndOfFrame();
        Destroy(character);
        character = GameObject.Instantiate(characterObj);
        character.transform.SetParent(characterContainer, false);
        // Unlocks the evolve button that the armed tap in OnClick locked.
        btnEvolution.interactable = true;
        btnEvolution.GetComponent<Image>().raycastTarget = true;

    }
    public void RenderScoreBar(float fillAmount)
    {
        imgTopBar.fillAmount = fillAmount;
    }
    public void RenderScore(float score)
    {
        // The cast truncates toward zero, so 12.9 shows "12"; size 150 undoes the 75 set by
        // RenderEvolution.
        txtScore.text = ((int)score).ToString();
        txtScore.fontSize = 150;
    }
    public void Transmute()
    {
        // Toggles the character and the sparkle parent every second until the view is disabled;
        // a new call replaces the running toggle, which lives only in disposable.
        disposable.Clear();
        // Fires once a second; each tick flips the active state of the character and of the
        // sparkle parent.
        Observable.Timer(TimeSpan.FromSeconds(1))
            .RepeatSafe()
            .Do(_ =>
            {
                character.SetActive(!character.activeSelf);
                sparkingMonkeyParent.gameObject.SetActive(!sparkingMonkeyParent.gameObject.activeSelf);
            })
            .Subscribe().AddTo(disposable);
    }
    public void ShowAdBoost(int boostValue)
    {
        btnAdBoost.SetActive(true);
        // The button appears with an empty fill and a label such as "3X" until RenderAdBoost
        // starts the fill.
        imgBoostAd.fillAmount = 0;
        txtAdBoost.text = boostValue + "X";
    }
    public void RenderBoostAd(int boostValue)
    {
        txtAdBoost.text = boostValue + "X";
    }
    public void RenderAdBoost(float duration)
    {
        // Fills linearly from 0 to full over the boost duration and hides the button when done;
        // calling again stops the running fill and restarts from zero.
        imgBoostAd.DOKill();
        imgBoostAd.DOFillAmount(1, duration).ChangeStartValue(0f).OnComplete(() => HideAdBoost()).SetEase(Ease.Linear);
    }
    public void HideAdBoost()
    {
        btnAdBoost.SetActive(false);
    }
    public void RenderEvolution()
    {
        // Arms the evolve button so that its next tap takes the evolve branch in OnClick.
        isEvolution = true;
        btnEvolution.interactable = true;
        btnEvolution.GetComponent<Image>().raycastTarget = true;
        txtScore.fontSize = 75;
		txtScore.DOText("TAP ME", .5f, true, ScrambleMode.Uppercase);

        imgTopBar.fillAmount = 1;
        imgBotBoostRight.DOFillAmount(.4f, .5f);
		imgBotBoostLeft.DOFillAmount(.4f, .5f);
		txtBoost.DOText("EVOLUTE IT", .5f, true, ScrambleMode.Uppercase);
        var bounceStartSize = new Vector2(284, 284);
        // Bounces from 284 back to the size read at call time, such as 344 after an evolve reset,
        // in 30 loops of 0.5 s each, about 15 s unless killed.
        scoreTween = rectScore.DOSizeDelta(rectScore.sizeDelta, .5f).ChangeStartValue(bounceStartSize).SetLoops(30).SetEase(Ease.InBounce);
        // A speed of 4 also sets dnaVelocity to 0.1.
        ChangeAnimationSpeedDNA(4);
    }
    public void RenderBoost(int boostValue, float boostAmount)
    {
        // Both bars tween to the same fill in 0.1 s.
        imgBotBoostRight.DOFillAmount(boostAmount, .1f);
        imgBotBoostLeft.DOFillAmount(boostAmount, .1f);

        // Values 1 to 5 pick matching tints; any other value, such as 0 or 6, falls back to the
        // tier 3 tints, while the label still shows the raw value, such as "6X".
        if (boostValue == 1)
		{
			imgBotBoostRight.DOColor(colorX1, .1f);
			imgBotBoostLeft.DOColor(colorX1, .1f);
			imgBoostBackground.DOColor(colorBgX1, .1f);
		}
		else if (boostValue == 2)
		{
			imgBotBoostRight.DOColor(colorX2, .1f);
			imgBotBoostLeft.DOColor(colorX2, .1f);
			imgBoostBackground.DOColor(colorBgX2, .1f);
		}
		else if (boostValue == 3)
		{
			imgBotBoostRight.DOColor(colorX3, .1f);
			imgBotBoostLeft.DOColor(colorX3, .1f);
			imgBoostBackground.DOColor(colorBgX3, .1f);
		}
        else if (boostValue == 4)
        {
            imgBotBoostRight.DOColor(colorX4, .1f);
            imgBotBoostLeft.DOColor(colorX4, .1f);
            imgBoostBackground.DOColor(colorBgX4, .1f);
        }
        else if (boostValue == 5)
        {
            imgBotBoostRight.DOColor(colorX5, .1f);
            imgBotBoostLeft.DOColor(colorX5, .1f);
            imgBoostBackground.DOColor(colorBgX5, .1f);
        }
        else
        {
			imgBotBoostRight.DOColor(colorX3, .1f);
			imgBotBoostLeft.DOColor(colorX3, .1f);
			imgBoostBackground.DOColor(colorBgX3, .1f);
       	}

        txtBoost.text = boostValue + "X";
    }
    public void ChangeAnimationSpeedDNA(float speed)
    {
        animationDNA_1.timeScale = speed;
        animationDNA_2.timeScale = speed;

        // For example, a speed of 1 gives 0.025.
        dnaVelocity = .025f * speed;
    }
    public void ShowReborn()
    {
        btnReborn.gameObject.SetActive(true);
    }
    public void HideReborn()
    {
        btnReborn.gameObject.SetActive(false);
    }
    public void Hide()
    {
        characterContainer.gameObject.SetActive(false);
        animationDNA_1.gameObject.SetActive(false);
        animationDNA_2.gameObject.SetActive(false);
        scoreTween.Kill();
        // The open-area button hides one second after the character does; the coroutine is not
        // stored, so Show does not stop it.
        StartCoroutine(HideCoroutine());
    }
    private IEnumerator HideCoroutine()
    {
        yield return new WaitForSeconds(1);
        btnClickArea.gameObject.SetActive(false);
    }
    public void Show()
    {
        // Unlike Hide, Show turns everything on at once with no delay.
        btnClickArea.gameObject.SetActive(true);
        characterContainer.gameObject.SetActive(true);
        animationDNA_1.gameObject.SetActive(true);
        animationDNA_2.gameObject.SetActive(true);
    }
}
