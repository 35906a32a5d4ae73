/*
 * Turns controller calls into changes on the battle screen, and turns the four boost buttons into
 * broker messages. Start hides both special containers, routes every button click through OnClick
 * by instance id, and switches the music. Each boost has a pair of methods: one fills a duration
 * image from empty to full while hiding that boost's countdown text, and the other writes the
 * whole seconds left into that text. The scene swap and the boss intro run as coroutines on this
 * component, so deactivating the GameObject stops them.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;

/// <summary>
/// Battle screen view. It draws the enemy bar and preview, boost fills and cooldown counters, and
/// runs the boss and final-battle intros. Boost clicks go out as EVENT_WAR_BOOST messages
/// carrying the boost name.
/// </summary>
public class WarView : MonoBehaviour
{
    // Warrior
    public Image imgBarEnemyPopulation;
    public Text txtBarEnemy;
    public Image imgEnemyPreview;

    // Boosts
    public Button boostClickAuto;
    public Button boostRage;
    public Button boostWave;
    public Button boostMeteor;

    public Image boostClickAutoDuration;
    public Image boostRageDuration;
    public Image boostWaveDuration;
    public Image boostMeteorDuration;

    public Text boostClickAutoCooldown;
    public Text boostRageCooldown;
    public Text boostWaveCooldown;
    public Text boostMeteorCooldown;

    // Specials
    public GameObject bossViewContainer;
    public GameObject ragarokViewContainer;

    // Misc
    public Text bossFight;
    public Transform sceneContainer;
    /// <summary>
    /// Holds the instance made by the last RefreshScene so that the next call can destroy it before
    /// making a new one.
    /// </summary>
    private GameObject scene;

    // Use this for initialization
    void Start()
    {
        bossViewContainer.SetActive(false);
        ragarokViewContainer.SetActive(false);
        
        // Each lambda passes the clicked button's instance id, and OnClick compares it against the
        // same four buttons to choose the boost name.
        boostClickAuto.OnClickAsObservable().Subscribe(_ => OnClick(boostClickAuto.GetInstanceID()));
        boostRage.OnClickAsObservable().Subscribe(_ => OnClick(boostRage.GetInstanceID()));
        boostWave.OnClickAsObservable().Subscribe(_ => OnClick(boostWave.GetInstanceID()));
        boostMeteor.OnClickAsObservable().Subscribe(_ => OnClick(boostMeteor.GetInstanceID()));

        AudioService.Instance.MusicSwitchScene("War");
    }

    /// <summary>
    /// The button sound plays for every call, but an id that matches none of the four buttons
    /// publishes nothing.
    /// </summary>
    void OnClick(int buttonId)
    {
        AudioService.Instance.PlayButton();
        if (buttonId == boostClickAuto.GetInstanceID())
        {
            // Boost 1
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_WAR_BOOST, "boostClickAuto"));
        }
        else if (buttonId == boostRage.GetInstanceID())
        {
            // Boost 2
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_WAR_BOOST, "boostRage"));
        }
        else if (buttonId == boostWave.GetInstanceID())
        {
            // Boost 3
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_WAR_BOOST, "boostWave"));
        }
        else if (buttonId == boostMeteor.GetInstanceID())
        {
            // Boost 4
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_WAR_BOOST, "boostMeteor"));
        }
    }

    /// <summary>
    /// fillAmount is used as given; an Image fill runs from 0 (empty) to 1 (full), so 0.25 shows a
    /// quarter bar.
    /// </summary>
    public void RenderBarEnemyPopulation(string text, float fillAmount)
    {
        txtBarEnemy.text = text;
        imgBarEnemyPopulation.fillAmount = fillAmount;
    }

    public void RenderEnemyPreview(Sprite preview)
    {
        imgEnemyPreview.sprite = preview;
    }

    public void BoostClickAuto(float duration)
    {
        boostClickAutoCooldown.enabled = false;
        // ChangeStartValue(0f) restarts the fill from empty on every call. With duration 10 and
        // linear ease the bar is half full after 5 seconds, and the countdown text only reappears
        // once the bar is full.
        boostClickAutoDuration.DOFillAmount(1f, duration).ChangeStartValue(0f).OnComplete(() => { boostClickAutoCooldown.enabled = true; }).SetEase(Ease.Linear);
    }

    public void BoostRage(float duration)
    {
        boostRageCooldown.enabled = false;
        boostRageDuration.DOFillAmount(1f, duration).ChangeStartValue(0f).OnComplete(() => { boostRageCooldown.enabled = true; }).SetEase(Ease.Linear);
    }

    public void BoostWave(float duration)
    {
        boostWaveCooldown.enabled = false;
        boostWaveDuration.DOFillAmount(1f, duration).ChangeStartValue(0f).OnComplete(() => { boostWaveCooldown.enabled = true; }).SetEase(Ease.Linear);
    }

    public void BoostMeteor(float duration)
    {
        boostMeteorCooldown.enabled = false;
        boostMeteorDuration.DOFillAmount(1f, duration).ChangeStartValue(0f).OnComplete(() => { boostMeteorCooldown.enabled = true; }).SetEase(Ease.Linear);
    }

    public void BoostClickAutoCooldown(float timeLeft)
    {
        // The cast truncates toward zero, so 4.9 seconds shows as 4 and anything under one second
        // shows as 0.
        boostClickAutoCooldown.text = ((int)timeLeft).ToString();
    }

    public void BoostRageCooldown(float timeLeft)
    {
        boostRageCooldown.text = ((int)timeLeft).ToString();
    }

    public void BoostWaveCooldown(float timeLeft)
    {
        boostWaveCooldown.text = ((int)timeLeft).ToString();
    }

    public void BoostMeteorCooldown(float timeLeft)
    {
        boostMeteorCooldown.text = ((int)timeLeft).ToString();
    }

    public void RefreshScene(GameObject sceneObj)
    {
        StartCoroutine(RefreshSceneCoroutine(sceneObj));
    }

    private IEnumerator RefreshSceneCoroutine(GameObject sceneObj)
    {
        // The old scene is destroyed and the new one is made only after this frame has rendered,
        // not in the middle of the current frame.
        yield return new WaitForEndOfFrame();
        Destroy(scene);
        scene = Instantiate(sceneObj);
        // Passing false keeps the prefab's local position, rotation and scale relative to the
        // container rather than its world placement.
        scene.transform.SetParent(sceneContainer, false);

    }
    

    public void RenderBossFight()
    {
        bossFight.gameObject.SetActive(true);
        StartCoroutine(BossFight());
    }

    public void RenderRagnarokFight()
    {
        // Deactivating this view also stops any of its running coroutines, such as the boss intro.
        ragarokViewContainer.SetActive(true);
        gameObject.SetActive(false);
    }

    private IEnumerator BossFight()
    {
        // Three cycles of a one-second fade out and a one-second fade in, six seconds in all. Each
        // wait matches its tween's length, so every fade finishes before the next one starts.
        for (int i = 0; i < 3; i++)
        {
            bossFight.DOFade(0, 1.0f);
            yield return new WaitForSeconds(1.0f);
            bossFight.DOFade(1, 1.0f);
            yield return new WaitForSeconds(1.0f);
        }
        bossFight.gameObject.SetActive(false);
        bossViewContainer.SetActive(true);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Unlike RenderRagnarokFight, this only shows the container and leaves the battle view active.
    /// </summary>
    public void RagnarokFight()
    {
        ragarokViewContainer.gameObject.SetActive(true);
    }
}
