/*
 * Shows one part slot with a lock overlay, a colored progress line and a character image. SetLock
 * and SetUnlock switch the overlay and the line color at once. Unlock and UnlockSpecial instead
 * fill the line from empty to full over two seconds and then flash the border from red to green.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ScrollContainerBehaviour : MonoBehaviour
{
    public Image itemBorder;
    public Image character;
    public Image line;

    public GameObject closePart;

    private const string COLOR_RED = "EF4E89FF";
    private const string COLOR_GREEN = "9FE136FF";

    //---------------------------------
    // Round State / Unlock
    //---------------------------------

    // Use this for initialization
    void Start()
    {
        
    }

    // Set Part Lock
    public void SetLock()
    {
        closePart.SetActive(true);
        line.color = BGColor.HexToColor(COLOR_RED);
    }

    // Set Part Unlock
    public void SetUnlock()
    {
        closePart.SetActive(false);
        line.color = BGColor.HexToColor(COLOR_GREEN);
    }

    public void SetPreview(Sprite preview)
    {
        closePart.SetActive(false);
        character.sprite = preview;
    }

    // Unlock One Part
    public void Unlock()
    {
        closePart.SetActive(true);

        line.color = BGColor.HexToColor(COLOR_GREEN);
        
        line.fillAmount = 0;
        // Unlock keeps the overlay up while the line fills and removes it only in the completion
        // callback.
        line.DOFillAmount(1, 2).OnComplete(() => OnItemFillCallback());
    }

    // Callback when itme reach full (100%)
    private void OnItemFillCallback()
    {
        itemBorder.color = BGColor.HexToColor(COLOR_RED);
        // Five loops of a 0.5 second tween flash the border for about 2.5 seconds. With DOTween's
        // default restart loops, the color snaps back to red at the start of each loop.
        itemBorder.DOColor(BGColor.HexToColor(COLOR_GREEN), 0.5f).SetLoops(5);
        closePart.SetActive(false);
    }

     // Unlock One Part
    public void UnlockSpecial(Sprite preview)
    {
        // Unlike Unlock, the overlay goes away at once, and the new preview sprite appears only
        // after the fill completes.
        closePart.SetActive(false);

        line.color = BGColor.HexToColor(COLOR_GREEN);
        
        line.fillAmount = 0;
        line.DOFillAmount(1, 2).OnComplete(() => OnItemFillSpecialCallback(preview));
    }

     // Callback when itme reach full (100%)
    private void OnItemFillSpecialCallback(Sprite preview)
    {
        itemBorder.color = BGColor.HexToColor(COLOR_RED);
        itemBorder.DOColor(BGColor.HexToColor(COLOR_GREEN), 0.5f).SetLoops(5);

        character.sprite = preview;
    }
}
