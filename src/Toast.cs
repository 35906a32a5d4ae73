using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// Shows a text notice for 3 seconds each time an EVENT_TOAST message arrives.
/// </summary>
public class Toast : MonoBehaviour
{
    public Image toastImage;
    public Text toastText;

    public CompositeDisposable disposables;

    // Use this for initialization
    void Start()
    {
        toastImage.enabled = false;
        toastText.enabled = false;
    }

    void OnEnable()
    {
        disposables = new CompositeDisposable();

        MessageBroker.Default.Receive<MessageBase> ().Where(msg => msg.id == GameShareData.EVENT_TOAST).Subscribe(msg => {
            OnMessage(msg);
        }).AddTo(disposables);
    }

    void OnDisable()
    {
        this.disposables.Dispose();
    }

    public void OnMessage(MessageBase msg)
    {
        switch (msg.id)
        {
            case GameShareData.EVENT_TOAST:
                // A payload that is not a string becomes null here.
                var text = msg.data as string;

                ShowText(text);
                break;
        }
    }

    // Toast
    void ShowText(string text)
    {
        toastImage.enabled = true;
        toastText.enabled = true;

        toastText.text = text;

        // Each notice starts its own timer and stops the one before, so every text stays 3 seconds.
        StopAllCoroutines();
        StartCoroutine(HideTextCoroutine());
    }

    IEnumerator HideTextCoroutine()
    {
        yield return new WaitForSeconds(3.0f);
        toastImage.enabled = false;
        toastText.enabled = false;
    }
}
