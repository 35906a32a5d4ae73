/*
 * Turns a pointer press on this object into a click sound and an EVENT_CLICK_AREA message.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UniRx;
using Random = UnityEngine.Random;

public class ClickArea : MonoBehaviour, IPointerDownHandler
{
    public void OnPointerDown(PointerEventData data)
    {
        AudioService.Instance.PlayClick();

        // data.position is in screen pixels, not world space, so listeners must convert it
        // themselves.
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_CLICK_AREA, data.position));
    }
}
