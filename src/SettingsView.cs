/*
 * Opens and closes the settings panel in response to broker messages and keeps windowIsActive in
 * step with it. While enabled, it listens for EVENT_SETTINGS, whose bool payload chooses open or
 * closed, and for EVENT_CLOSE_WINDOWS, which always closes the panel. Button clicks toggle sound
 * or music in AudioService and swap the icon to match the new state, or start a Facebook login.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class SettingsView : MonoBehaviour
{
    public GameObject panelSettings;

    public Button buttonSound;
    public Button buttonMusic;
    public Button buttonFacebook;

    public Sprite soundOn;
    public Sprite soundOff;

    public Sprite musicOn;
    public Sprite musicOff;

    bool isMusic;
    bool isSound;

    /// <summary>
    /// A new set replaces it on each OnEnable and is disposed on OnDisable, so both subscriptions
    /// end when the object is disabled.
    /// </summary>
    public CompositeDisposable disposables;

    void Start()
    {
        buttonSound.onClick.AddListener(() => {
            OnClick(buttonSound.GetInstanceID());
        });

        buttonMusic.onClick.AddListener(() => {
            OnClick(buttonMusic.GetInstanceID());
        });

        buttonFacebook.onClick.AddListener(() => {
            OnClick(buttonFacebook.GetInstanceID());
        });
    }
    
    void OnEnable()
    {
        disposables = new CompositeDisposable();

        MessageBroker.Default.Receive<MessageBase> ().Where(msg => msg.id == GameShareData.EVENT_SETTINGS).Subscribe(msg => {
            OnMessage(msg);
        }).AddTo(disposables);

        MessageBroker.Default.Receive<MessageBase> ().Where(msg => msg.id == GameShareData.EVENT_CLOSE_WINDOWS).Subscribe(msg => {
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
            case GameShareData.EVENT_SETTINGS:
                // The payload must be a bool. Any other type makes the cast throw.
                var openSettingsMenu = (bool)msg.data;

                if (openSettingsMenu)
                {
                    GameRoot.Instance.windowIsActive = true;
                    panelSettings.SetActive(true);
                }
                else
                {
                    GameRoot.Instance.windowIsActive = false;
                    panelSettings.SetActive(false);
                }

                break;
            case GameShareData.EVENT_CLOSE_WINDOWS:
                GameRoot.Instance.windowIsActive = false;
                panelSettings.SetActive(false);
                break;
        }
    }

    private void OnClick(int buttonId)
    {
        // Buttons are told apart by instance ID, matching the IDs their listeners pass in Start.
        if (buttonId == buttonSound.GetInstanceID())
        {
            AudioService.Instance.SoundTurnOnOff();
            // The icon is chosen from the status read after the toggle, so it shows the new state.
            // Start never sets the icons, so they reflect the audio status only after the first
            // click.
            if (AudioService.Instance.GetSoundStatus() == true)
            {
                buttonSound.image.sprite = soundOn;
            }
            else
            {
                buttonSound.image.sprite = soundOff;
            }
        }
        else if (buttonId == buttonMusic.GetInstanceID())
        {
            AudioService.Instance.MusicTurnOnOff();
            if (AudioService.Instance.GetMusicStatus() == true)
            {
                buttonMusic.image.sprite = musicOn;
            }
            else
            {
                buttonMusic.image.sprite = musicOff;
            }
        }
        else if (buttonId == buttonFacebook.GetInstanceID())
        {
            FacebookManager.Instance.Login();
        }
    }
}
