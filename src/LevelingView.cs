/*
 * Drives the leveling screen's UI: button clicks are turned into messages on UniRx's MessageBroker
 * rather than handled here, while other code calls the public Render, Boost and Cooldown methods
 * to push bar fills, labels and boost timers into the view. The five boost buttons and the ad
 * window's watch and close buttons all feed one OnClick method, which tells them apart by Unity
 * instance ID. The ad window and the adIsNotFromDrone flag are the only state that clicks change
 * here. Character, scene and food objects are created under their containers in coroutines that
 * wait for the end of the frame. Food flies toward the current character, so a character must
 * already have been created before any food spawns.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UniRx;
using System;

public class LevelingView : MonoBehaviour
{
    /// <summary>
    /// Camera used to turn screen-space tap positions into world positions when tapped food is
    /// spawned.
    /// </summary>
    public Camera levelingCamera;

    public Image imgBarHealth;
    public Image imgBarDamage;
    public Text txtBarHealth;
    public Text txtBarDamage;

    public Text levelupText;
    /// <summary>
    /// Its children are destroyed in Start, and RenderLevelUpText calls ShowEffect on it with the
    /// attribute name.
    /// </summary>
    public LevelUpEffect effect;

    public Button boostHealth;
    public Button boostHealthAuto;
    public Button boostAd;
    public Button boostDamage;
    public Button boostDamageAuto;

    public GameObject window;
    public Text timeLeftText;
    public Button watchButton;
    public Button closeButton;
    public Button closeButton2;
    /// <summary>
    /// Shows twoH when GameRoot reports time left on the ad boost, otherwise fourH; the sprite is
    /// picked each time the ad window opens.
    /// </summary>
    public Image timeForViewImage;
    public Sprite fourH;
    public Sprite twoH;

    /// <summary>
    /// Each of these images is filled from 0 to 1 over a boost's duration by the matching Boost
    /// method.
    /// </summary>
    public Image boostHealthDuration;
    public Image boostHealthAutoDuration;
    public Image boostAdDuration;
    public Image boostDamageDuration;
    public Image boostDamageAutoDuration;

    /// <summary>
    /// Each label is hidden while its boost fill runs and shown again when the fill completes; its
    /// number is set by the matching Cooldown method.
    /// </summary>
    public Text boostHealthCooldown;
    public Text boostHealthAutoCooldown;
    public Text boostAdCooldown;
    public Text boostDamageCooldown;
    public Text boostDamageAutoCooldown;

    public Transform characterContainer;
    public Transform sceneContainer;
    public Transform foodContainer;

    /// <summary>
    /// Set to true just before an ad is shown from the watch button; nothing in this class sets it
    /// back to false.
    /// </summary>
    public bool adIsNotFromDrone;

    /// <summary>
    /// Current instances replaced by the refresh coroutines; character is also the target that
    /// every food item moves toward.
    /// </summary>
    GameObject character;
    GameObject scene;

    private void Start()
    {
        // The ad window starts hidden and is opened only by the boostAd button.
        window.SetActive(false);

        // Clears any children left under the effect object so that it starts empty.
        foreach (Transform child in effect.transform)
        {
            Destroy(child.gameObject);
        }

        // Each subscription passes its own button's instance ID, so that OnClick can tell which
        // button fired.
        boostHealth.OnClickAsObservable()
            .Subscribe(_ =>
            {
                OnClick(boostHealth.GetInstanceID());
            });

        boostHealthAuto.OnClickAsObservable()
            .Subscribe(_ =>
            {
                OnClick(boostHealthAuto.GetInstanceID());
            });

        boostAd.OnClickAsObservable()
            .Subscribe(_ =>
            {
                OnClick(boostAd.GetInstanceID());
            });

        boostDamage.OnClickAsObservable()
            .Subscribe(_ =>
            {
                OnClick(boostDamage.GetInstanceID());
            });

        boostDamageAuto.OnClickAsObservable()
            .Subscribe(_ =>
            {
                OnClick(boostDamageAuto.GetInstanceID());
            });

        watchButton.OnClickAsObservable()
            .Subscribe(_ =>
            {
                OnClick(watchButton.GetInstanceID());
            });

        closeButton.OnClickAsObservable()
            .Subscribe(_ =>
            {
                OnClick(closeButton.GetInstanceID());
            });

        closeButton2.OnClickAsObservable()
            .Subscribe(_ =>
            {
                OnClick(closeButton2.GetInstanceID());
            });

        // Switches the music to the leveling track as the screen starts.
        AudioService.Instance.MusicSwitchScene("Leveling");
    }

    //OnClick callback
    private void OnClick(int buttonId)
    {
        // Every click plays the button sound before branching, including the close buttons.
        AudioService.Instance.PlayButton();

        // The four stat boosts only publish EVENT_LEVELING_BOOST with the button's name as
        // payload; this view does not start their fill animations itself.
        if (buttonId == boostHealth.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_LEVELING_BOOST, "boostHealth"));
        }
        else if (buttonId == boostHealthAuto.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_LEVELING_BOOST, "boostHealthAuto"));
        }
        else if (buttonId == boostAd.GetInstanceID())
        {
            // The ad boost publishes no boost event; it opens a confirmation window and asks for a
            // blur behind it.
            window.SetActive(true);

            if(GameRoot.Instance.boostAdLevelingTimeLeft > 0)
            {
                timeForViewImage.sprite = twoH;
            }
            else
            {
                timeForViewImage.sprite = fourH;
            }

            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, true));
        }
        else if (buttonId == boostDamage.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_LEVELING_BOOST, "boostDamage"));
        }
        else if (buttonId == boostDamageAuto.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_LEVELING_BOOST, "boostDamageAuto"));
        }
        //yes
        else if (buttonId == watchButton.GetInstanceID())
        {
            // Blur is turned off and the window closed before the ad check, whether or not an ad
            // is available.
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, false));
            window.SetActive(false);

            if (BGMediationService.Instance.IsAvailable())
            {
                // The flag is set only when an ad is actually shown; when none is available the
                // player gets a toast instead.
                adIsNotFromDrone = true;
                BGMediationService.Instance.Show();
            }
            else
            {
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TOAST, "Ooops! Your ad is not ready yet."));
            }
        }
        else if (buttonId == closeButton.GetInstanceID())
        {
            // Both close buttons do the same thing: remove the blur and hide the window without
            // showing an ad.
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, false));
            window.SetActive(false);
        }
        else if (buttonId == closeButton2.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, false));
            window.SetActive(false);
        }
    }

    //render healthbar
    public void RenderBarHealth(float fillAmount)
    {
        // fillAmount is the filled fraction of the bar from 0 to 1, so 0.25 fills a quarter.
        imgBarHealth.fillAmount = fillAmount;
    }

    //render damagebar
    public void RenderBarDamage(float fillAmount)
    {
        imgBarDamage.fillAmount = fillAmount;
    }

    //render text healthbar
    public void RenderTextBarHealth(string level)
    {
        // The caller supplies the full label text; nothing is formatted here.
        txtBarHealth.text = level;
    }

    //render text damagebar
    public void RenderTextBarDamage(string level)
    {
        txtBarDamage.text = level;
    }

    //render levelup text
    public void RenderLevelUpText(string attribute)
    {
        // Plays the effect for the attribute, then shows the label, e.g. "Health Level UP!" for
        // attribute "Health".
        effect.ShowEffect(attribute);
        levelupText.gameObject.SetActive(true);
        levelupText.color = Color.white;
        levelupText.text = attribute + " Level UP!";
        // The text fades from white to transparent over 3 seconds and is then hidden. The color is
        // reset to white first so that a second level-up does not start already faded, and the
        // earlier fade is stopped so that it does not hide the new text.
        levelupText.DOKill();
        levelupText.DOFade(0, 3).SetEase(Ease.Linear).OnComplete(() =>
        {
            levelupText.gameObject.SetActive(false);
        });
    }

    //boostHealth animate
    public void BoostHealth(float duration)
    {
        // Hiding the label keeps the countdown number off the button while the fill runs.
        boostHealthCooldown.enabled = false;
        // The fill restarts from 0 on every call and reaches 1 after duration seconds at a
        // constant rate because of the linear ease; the label reappears on completion.
        boostHealthDuration.DOFillAmount(1, duration).ChangeStartValue(0f).OnComplete(()=>
        {
            boostHealthCooldown.enabled = true;
        }).SetEase(Ease.Linear);
    }

    //boostHealthAuto animate
    public void BoostHealthAuto(float duration)
    {
        boostHealthAutoCooldown.enabled = false;
        // Works like BoostHealth but sets no ease, so DOTween's default ease applies and the fill
        // does not grow at a constant rate.
        boostHealthAutoDuration.DOFillAmount(1, duration).ChangeStartValue(0f).OnComplete(() =>
        {
            boostHealthAutoCooldown.enabled = true;
        });
    }

    //boostAd animate
    public void BoostAd(float duration)
    {
        boostAdCooldown.enabled = false;
        boostAdDuration.DOFillAmount(1, duration).ChangeStartValue(0f).OnComplete(() =>
        {
            boostAdCooldown.enabled = true;
        });
    }

    //boostDamage animate
    public void BoostDamage(float duration)
    {
        boostDamageCooldown.enabled = false;
        boostDamageDuration.DOFillAmount(1, duration).ChangeStartValue(0f).OnComplete(() =>
        {
            boostDamageCooldown.enabled = true;
        });
    }

    //boostDamageAuto animate
    public void BoostDamageAuto(float duration)
    {
        boostDamageAutoCooldown.enabled = false;
        boostDamageAutoDuration.DOFillAmount(1, duration).ChangeStartValue(0f).OnComplete(() =>
        {
            boostDamageAutoCooldown.enabled = true;
        });
    }

    //boostHealth cooldown
    public void BoostHealthCooldown(float timeLeft)
    {
        // The cast truncates toward zero, so 4.9 seconds shows "4" and 0.5 shows "0".
        boostHealthCooldown.text = ((int)timeLeft).ToString();
    }

    //boostHealthAuto cooldown
    public void BoostHealthAutoCooldown(float timeLeft)
    {
        boostHealthAutoCooldown.text = ((int)timeLeft).ToString();
    }

    //boostAd cooldown
    public void BoostAdCooldown(float timeLeft)
    {
        boostAdCooldown.text = ((int)timeLeft).ToString();
    }

    //boostDamage cooldown
    public void BoostDamageCooldown(float timeLeft)
    {
        boostDamageCooldown.text = ((int)timeLeft).ToString();
    }

    //boostDamageAuto cooldown
    public void BoostDamageAutoCooldown(float timeLeft)
    {
        boostDamageAutoCooldown.text = ((int)timeLeft).ToString();
    }


    //refresh character
    public void RefreshCharacter(GameObject characterObj)
    {
        // The swap is deferred to the end of the frame inside a coroutine, so the old character
        // stays visible until then.
        StartCoroutine(RefreshCharacterCoroutine(characterObj));
    }

    private IEnumerator RefreshCharacterCoroutine(GameObject characterObj)
    {
        yield return new WaitForEndOfFrame();

        // The previous instance is removed so that only one character sits under the container.
        Destroy(character);

        character = Instantiate(characterObj);
        // Passing false keeps the prefab's local transform relative to the container.
        character.transform.SetParent(characterContainer, false);
        MeshRenderer characterRenderer = character.GetComponent<MeshRenderer>();
        // The prefab's root must carry a MeshRenderer; order 100 draws it above renderers with a
        // lower sorting order in the same layer.
        characterRenderer.sortingOrder = 100;
    }

    //refresh scene
    public void RefreshScene(GameObject sceneObj)
    {
        StartCoroutine(RefreshSceneCoroutine(sceneObj));
    }

    private IEnumerator RefreshSceneCoroutine(GameObject sceneObj)
    {
        yield return new WaitForEndOfFrame();

        // Uses the same replace pattern as the character: the old scene is removed and the new one
        // parented with its local transform kept.
        Destroy(scene);

        scene = Instantiate(sceneObj);
        scene.transform.SetParent(sceneContainer, false);
    }

    //spawn food
    public void SpawnFood(Vector2 foodPos, GameObject foodPrefab)
    {
        StartCoroutine(SpawnFoodCoroutine(foodPos, foodPrefab));
    }

    private IEnumerator SpawnFoodCoroutine(Vector2 foodPos, GameObject foodPrefab)
    {
        yield return new WaitForEndOfFrame();

        // foodPos arrives in screen pixels; storing the world point back in a Vector2 drops z, so
        // the food is created at z 0.
        foodPos = levelingCamera.ScreenToWorldPoint(foodPos);

        GameObject foodTemp = Instantiate(foodPrefab, foodPos, Quaternion.identity);
        // Passing false keeps the computed position as the object's local position under
        // foodContainer.
        foodTemp.transform.SetParent(foodContainer, false);

        // The target is read once, so food flies to where the character was at spawn time.
        Vector3 movePos = character.transform.localPosition;
        // Random spin of up to two full turns either way about the z axis.
        Vector3 rotatePos = new Vector3(0, 0, UnityEngine.Random.Range(-720f, 720f));
        // Flight time is random between 0.75 and 2 seconds, and the fade ends 0.1 seconds sooner;
        // a 1.5 second flight is fully faded at 1.4 seconds, before the object is destroyed.
        float animTime = UnityEngine.Random.Range(0.75f, 2f);

        foodTemp.GetComponent<SpriteRenderer>().DOFade(0, animTime - 0.1f).SetEase(Ease.InCirc);
        foodTemp.transform.DORotate(rotatePos, animTime);
        // The food object is destroyed as soon as its move completes.
        foodTemp.transform.DOMove(movePos, animTime).OnComplete(() => {
            Destroy(foodTemp);
        });
    }

    //spawn auto food
    public void SpawnAutoFood(GameObject foodPrefab)
    {
        StartCoroutine(SpawnAutoFoodCoroutine(foodPrefab));
    }

    private IEnumerator SpawnAutoFoodCoroutine(GameObject foodPrefab)
    {
        yield return new WaitForEndOfFrame();
        
        //original pos
        Vector2 foodPos = new Vector2(UnityEngine.Random.Range(-3.25f, 3.25f), 5.5f);
   
        GameObject foodTemp = Instantiate(foodPrefab, foodPos, Quaternion.identity);
        foodTemp.transform.SetParent(foodContainer, false);

        Vector3 movePos = character.transform.localPosition;
        Vector3 rotatePos = new Vector3(0, 0, UnityEngine.Random.Range(-720f, 720f));
        float animTime = UnityEngine.Random.Range(0.75f, 2f);

        foodTemp.GetComponent<SpriteRenderer>().DOFade(0, animTime - 0.1f).SetEase(Ease.InCirc);
        foodTemp.transform.DORotate(rotatePos, animTime);

        foodTemp.transform.DOMove(movePos, animTime).OnComplete(() => {
            Destroy(foodTemp);
        });
    }
}
