/*
 * Draws the boss fight's interface for BossController: the two health bars, the fighters'
 * portraits, the victory panel and the loss message. Bar fill values are tweened, and their colour
 * shifts from green toward red as health drops. The victory panel adds a copy of the character
 * prefab it is given and starts the crown and particle animations. The loss message blinks for two
 * seconds and then hides.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Spine.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class BossView : MonoBehaviour
{
    public Image imgBarBossHealth;
    public Image imgBarPlayerHealth;

    public GameObject crownWindow;

    public RectTransform characterContainer;

    public SkeletonGraphic crownAnimation;
    public SkeletonGraphic particleAnimation;

    public GameObject bossImage;
    public GameObject playerImage;

    public Text bossFight;

    /// <summary>
    /// Bars are tinted with a blend from lastBarColor at zero health to initialBarColor at full
    /// health.
    /// </summary>
    private Color initialBarColor = BGColor.HexToColor("24FB26B4");
    private Color lastBarColor = BGColor.HexToColor("FB2424B4");

    public void RenderBarBossHealth(float fillAmount)
    {
        // The fill is tweened over 0.2 seconds, but the colour changes at once. Color.Lerp clamps
        // its fraction, so negative health shows the full lastBarColor.
        imgBarBossHealth.DOFillAmount(fillAmount, 0.2f);
        imgBarBossHealth.color = Color.Lerp(lastBarColor, initialBarColor, fillAmount);
    }

    public void RenderBarPlayerHealth(float fillAmount)
    {
        imgBarPlayerHealth.DOFillAmount(fillAmount, 0.2f);
        imgBarPlayerHealth.color = Color.Lerp(lastBarColor, initialBarColor, fillAmount);
    }

    public void ShowPanelPreview(GameObject prefabUI)
    {
        // Flags a window as open and publishes EVENT_BLUR before showing the victory panel.
        GameRoot.Instance.windowIsActive = true;
        crownWindow.SetActive(true);
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, true));
        StartCoroutine(RefreshCharacterCoroutine(prefabUI));

        crownAnimation.AnimationState.SetAnimation(0, "winponel", false);
        particleAnimation.AnimationState.SetAnimation(0, "partikul", true);
    }

    public void RenderImages(Character player, Character boss)
    {
        // On each portrait, child 1 holds the character sprite and child 0 is a frame tinted with
        // the character's hex colour.
        bossImage.transform.GetChild(1).GetComponent<Image>().sprite = ResourceManager.Instance.GetSprite(boss.preview);
        playerImage.transform.GetChild(1).GetComponent<Image>().sprite = ResourceManager.Instance.GetSprite(player.preview);

        bossImage.transform.GetChild(0).GetComponent<Image>().color = BGColor.HexToColor(boss.color);
        playerImage.transform.GetChild(0).GetComponent<Image>().color = BGColor.HexToColor(player.color);
    }

    private IEnumerator RefreshCharacterCoroutine(GameObject characterObj)
    {
        yield return new WaitForEndOfFrame();

        GameObject character = Instantiate(characterObj);
        // Parenting with worldPositionStays false keeps the prefab's local layout inside
        // characterContainer.
        character.transform.SetParent(characterContainer, false);
    }

    public void RenderBossLoss()
    {
        bossFight.text = "You lost";
        bossFight.gameObject.SetActive(true);

        StartCoroutine(BossLost());
    }

    private IEnumerator BossLost()
    {
        if (AudioService.Instance.GetSoundStatus())
            FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/FX LOST BATTLE", Vector3.zero);

        // Two cycles of a half-second fade-out and a half-second fade-in take two seconds,
        // matching the controller's wait before it changes scene.
        for (int i = 0; i < 2; i++)
        {
            bossFight.DOFade(0.0f, 0.5f);
            yield return new WaitForSeconds(0.5f);
            bossFight.DOFade(1.0f, 0.5f);
            yield return new WaitForSeconds(0.5f);
        }

        bossFight.gameObject.SetActive(false);
    }
}
