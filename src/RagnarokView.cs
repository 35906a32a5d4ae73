/*
 * Drives the boss-fight screen's UI. Start wires five buttons to one OnClick dispatcher, which
 * publishes boost events on the MessageBroker or switches to the Map scene. Other code pushes
 * state back through the public methods: boost duration fills and cooldown numbers, health bars
 * whose colour follows their fill, portraits, a win panel, a loss banner and the background scene.
 * Scene and character swaps are delayed to the end of the frame by coroutines. The current scene
 * instance is kept in a field so that each refresh can destroy the one before it.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;
using UniRx;


public class RagnarokView : MonoBehaviour
{
    public Button boostClickAuto;
    public Button boostRage;
    public Button boostWave;
    public Button boostMeteor;
    public Button btnAttack;
    public Image boostClickAutoDuration;
    public Image boostRageDuration;
    public Image boostWaveDuration;
    public Image boostMeteorDuration;

    public Text boostClickAutoCooldown;
    public Text boostRageCooldown;
    public Text boostWaveCooldown;
    public Text boostMeteorCooldown;

    public GameObject bossImage;
    public GameObject playerImage;
    public Image imgBarBossHealth;
    public Image imgBarPlayerHealth;
    public GameObject crownWindow;
    public RectTransform characterContainer;
    public Spine.Unity.SkeletonGraphic crownAnimation;
    public Spine.Unity.SkeletonGraphic particleAnimation;
    public Text bossFight;

    GameObject scene;
    public Transform sceneContainer;
    /// <summary>
    /// These are the two ends of the health-bar colour blend: initialBarColor is shown at a full
    /// bar and lastBarColor at an empty one.
    /// </summary>
    Color initialBarColor = BGColor.HexToColor("24FB26B4");
    Color lastBarColor = BGColor.HexToColor("FB2424B4");


    void Start()
    {
        // Each subscription passes its button's instance ID, and OnClick compares that ID against
        // the same five fields to find which button was pressed.
        this.boostClickAuto.OnClickAsObservable().Subscribe(_ => { OnClick(this.boostClickAuto.GetInstanceID()); });
        this.boostRage.OnClickAsObservable().Subscribe(_ => { OnClick(this.boostRage.GetInstanceID()); });
        this.boostWave.OnClickAsObservable().Subscribe(_ => { OnClick(this.boostWave.GetInstanceID()); });
        this.boostMeteor.OnClickAsObservable().Subscribe(_ => { OnClick(this.boostMeteor.GetInstanceID()); });
        this.btnAttack.OnClickAsObservable().Subscribe(_ => { OnClick(this.btnAttack.GetInstanceID()); });

        AudioService.Instance.MusicSwitchScene("War");
    }

    /// <summary>
    /// Every click plays the button sound first, whichever button it was. Boost buttons publish
    /// EVENT_WAR_BOOST with the boost's name string as the payload, and the attack button leaves
    /// for the Map scene.
    /// </summary>
    void OnClick(int buttonId)
    {
        AudioService.Instance.PlayButton();
        if (buttonId == this.boostClickAuto.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_WAR_BOOST, "boostClickAuto"));
        }
        else if (buttonId == this.boostRage.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_WAR_BOOST, "boostRage"));
        }
        else if (buttonId == this.boostWave.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_WAR_BOOST, "boostWave"));
        }
        else if (buttonId == this.boostMeteor.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_WAR_BOOST, "boostMeteor"));
        }
        else if (buttonId == this.btnAttack.GetInstanceID())
        {
            GameRoot.Instance.SwitchScene("Map");
        }
    }

    /// <summary>
    /// While a boost runs, its cooldown text is hidden and the duration image fills linearly from 0
    /// to 1 over duration seconds; the text comes back when the fill completes. ChangeStartValue
    /// resets the start to 0, with -1 keeping the given duration, so a repeat call restarts from
    /// empty. The other three Boost methods follow the same pattern.
    /// </summary>
    public void BoostClickAuto(float duration)
    {
        this.boostClickAutoCooldown.enabled = false;
        this.boostClickAutoDuration.DOFillAmount(1f, duration).ChangeStartValue(0f,-1)
            .OnComplete(() => this.boostClickAutoCooldown.enabled = true).SetEase(Ease.Linear);
    }

    public void BoostRage(float duration)
    {
        this.boostRageCooldown.enabled = false;
        this.boostRageDuration.DOFillAmount(1f, duration).ChangeStartValue(0f,-1)
            .OnComplete(() => this.boostRageCooldown.enabled = true).SetEase(Ease.Linear);
    }

    public void BoostWave(float duration)
    {
        this.boostWaveCooldown.enabled = false;
        this.boostWaveDuration.DOFillAmount(1f, duration).ChangeStartValue(0f,-1)
            .OnComplete(() => this.boostWaveCooldown.enabled = true).SetEase(Ease.Linear);

    }
    public void BoostMeteor(float duration)
    {
        this.boostMeteorCooldown.enabled = false;
        this.boostMeteorDuration.DOFillAmount(1f, duration).ChangeStartValue(0f,-1)
            .OnComplete(() => this.boostMeteorCooldown.enabled = true).SetEase(Ease.Linear);

    }

    /// <summary>
    /// The cast truncates toward zero, so 4.9 seconds shows as "4" and anything below 1 shows "0".
    /// </summary>
    public void BoostClickAutoCooldown(float timeLeft)
    {
        this.boostClickAutoCooldown.text = ((int)timeLeft).ToString();
    }
    public void BoostRageCooldown(float timeLeft)
    {
        this.boostRageCooldown.text = ((int)timeLeft).ToString();
    }
    public void BoostWaveCooldown(float timeLeft)
    {
        this.boostWaveCooldown.text = ((int)timeLeft).ToString();
    }
    public void BoostMeteorCooldown(float timeLeft)
    {
        this.boostMeteorCooldown.text = ((int)timeLeft).ToString();
    }

    /// <summary>
    /// The fill eases to its target over 0.2 seconds, but the colour is set at once from the target
    /// value. Color.Lerp clamps fillAmount to 0..1, so 1 gives initialBarColor, 0 gives
    /// lastBarColor and 0.5 gives their midpoint.
    /// </summary>
    public void RenderBarBossHealth(float fillAmount)
    {
        this.imgBarBossHealth.DOFillAmount(fillAmount, 0.2f);
        this.imgBarBossHealth.color = Color.Lerp(this.lastBarColor, this.initialBarColor, fillAmount);
    }

    public void RenderBarPlayerHealth(float fillAmount)
    {
        this.imgBarPlayerHealth.DOFillAmount(fillAmount, 0.2f);
        this.imgBarPlayerHealth.color = Color.Lerp(this.lastBarColor, this.initialBarColor, fillAmount);
    }

    /// <summary>
    /// The window flag and the blur message go out before the panel's content appears. The
    /// character prefab is added a frame later by the coroutine, while the crown animation plays
    /// once and the particle animation loops.
    /// </summary>
    public void ShowPanelPreview(GameObject prefabUI)
    {
        GameRoot.Instance.windowIsActive = true;
        this.crownWindow.SetActive(true);
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, true));

        StartCoroutine(RefreshCharacterCoroutine(prefabUI));

        this.crownAnimation.AnimationState.SetAnimation(0, "winponel", false);
        this.particleAnimation.AnimationState.SetAnimation(0, "partikul", true);
    }

    IEnumerator RefreshCharacterCoroutine(GameObject characterObj)
    {
        // Instantiation waits for the end of the frame. SetParent with false keeps the prefab's
        // local values, so it is laid out in characterContainer's space.
        yield return new WaitForEndOfFrame();
        var character = Instantiate(characterObj);
        character.transform.SetParent(this.characterContainer, false);
    }

    public void RenderImages(Character player, Character boss)
    {
        // Child 1 of each portrait receives the preview sprite and child 0 receives the colour
        // tint, so both portrait objects must keep that child order.
        this.bossImage.transform.GetChild(1).GetComponent<Image>().sprite =
            ResourceManager.Instance.GetSprite(boss.preview);
        this.playerImage.transform.GetChild(1).GetComponent<Image>().sprite =
            ResourceManager.Instance.GetSprite(player.preview);

        this.bossImage.transform.GetChild(0).GetComponent<Image>().color = BGColor.HexToColor(boss.color);
        this.playerImage.transform.GetChild(0).GetComponent<Image>().color = BGColor.HexToColor(player.color);
    }

    public void RenderBossLoss()
    {
        this.bossFight.text = "You lost";
        this.bossFight.gameObject.SetActive(true);
        StartCoroutine(BossLost());
    }

    /// <summary>
    /// The loss sound plays only when sound is switched on. The text then fades out and in twice at
    /// 0.5 seconds per fade, about two seconds in all, before it is hidden.
    /// </summary>
    IEnumerator BossLost()
    {
        if (AudioService.Instance.GetSoundStatus())
        {
            RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/FX LOST BATTLE", Vector3.zero);
        }
        
        for (int i = 0; i < 2; i++)
        {

            this.bossFight.DOFade(0, 0.5f);
            yield return new WaitForSeconds(0.5f);
            this.bossFight.DOFade(1, 0.5f);
            yield return new WaitForSeconds(0.5f);
        }
        this.bossFight.gameObject.SetActive(false);
        
    }

    public void RefreshScene(GameObject sceneObj)
    {

        StartCoroutine(RefreshSceneCoroutine(sceneObj));
    }

    IEnumerator RefreshSceneCoroutine(GameObject sceneObj)
    {
        // The swap waits for the end of the frame. The old instance held in scene is destroyed,
        // and the field then points at the new one, which is parented under sceneContainer without
        // changing its local values.
        yield return new WaitForEndOfFrame();

        Destroy(this.scene);
        this.scene = Instantiate(sceneObj);
        this.scene.transform.SetParent(this.sceneContainer, false);
    }
}
