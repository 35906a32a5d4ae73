/*
 * Gives a list item press feedback: its third child shrinks while pressed and springs back on
 * release, and a full click flashes the item's own Image.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class EvolutionItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    RectTransform rectTransform;

    void Start()
    {
        // Caches child index 2 once, so the item needs at least three children; that child is
        // scaled, not the item itself.
        rectTransform = transform.GetChild(2).GetComponent <RectTransform>();
    }

    public void OnPointerDown(PointerEventData data)
    {
        rectTransform.DOScale(0.9f, 0.2f);
    }

    public void OnPointerUp(PointerEventData data)
    {
        rectTransform.DOScale(1f, 0.2f);
    }

    /// <summary>
    /// Fires only when press and release land on the same object, after OnPointerUp has started the
    /// scale back.
    /// </summary>
    public void OnPointerClick(PointerEventData data)
    {
        //paint by tween color with DOTween
        UnityEngine.UI.Image image = gameObject.GetComponent<UnityEngine.UI.Image>();
        // The color is set first so every flash starts from the same color. Five Restart loops of
        // 0.5 s jump back to that color each time, last 2.5 s and end on the target color.
        image.color = BGColor.HexToColor("EF4E89FF");
        image.DOColor(BGColor.HexToColor("9FE136FF"), 0.5f).SetLoops(5);        
    }
}
