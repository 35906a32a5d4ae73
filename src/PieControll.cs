/*
 * Runs a pop-out ring menu: a central button toggles a backdrop and four option buttons, which
 * grow from scale zero and slide out from the origin to their layout positions on open, then
 * shrink back on close. Every button click goes through OnClick, which tells buttons apart by
 * instance ID. Opening and closing also publish blur, map-preview and settings messages through
 * MessageBroker, and a hide message from elsewhere closes the ring. isActive records whether the
 * ring is open and decides what PieSetActive leaves active.
 */
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class PieControll : MonoBehaviour {

    public Image background;

    public Button pieButton;

    public Button map;

    public Button creature;

    public Button evolution;

    public Button settings;

    private RectTransform backgroundRect;

    private RectTransform mapRect;

    private RectTransform creatureRect;

    private RectTransform evolutionRect;

    private RectTransform settingsRect;

    private Vector2 mapVector;

    private Vector2 creatureVector;

    private Vector2 evolutionVector;

    private Vector2 settingsVector;

    private bool isActive;

    private const float animationTime = 0.5f;

    private bool isSettings;

    private CompositeDisposable disposable;

    void Start () {
        // Each listener passes its button's instance ID, and OnClick compares it with the five
        // buttons to pick a branch.
        pieButton.onClick.AddListener(() => { OnClick(pieButton.GetInstanceID()); });
        map.onClick.AddListener(() => { OnClick(map.GetInstanceID()); });
        creature.onClick.AddListener(() => { OnClick(creature.GetInstanceID()); });
        evolution.onClick.AddListener(() => { OnClick(evolution.GetInstanceID()); });
        settings.onClick.AddListener(() => { OnClick(settings.GetInstanceID()); });

        backgroundRect = background.transform as RectTransform;

        mapRect = map.transform as RectTransform;

        creatureRect = creature.transform as RectTransform;

        evolutionRect = evolution.transform as RectTransform;

        settingsRect = settings.transform as RectTransform;

        // The positions set in the layout are the open positions: Show slides each button from the
        // origin out to its vector, and Hide slides it back to the origin.
        mapVector = mapRect.anchoredPosition;

        creatureVector = creatureRect.anchoredPosition;

        evolutionVector = evolutionRect.anchoredPosition;

        settingsVector = settingsRect.anchoredPosition;
        
        isActive = false;

        isSettings = false;

        // With isActive false this deactivates the backdrop and all four buttons, so the ring
        // starts closed.
        PieSetActive();
    }

    void OnEnable () {
        // An EVENT_PIE_CONTROLL_HIDE message force-closes the ring; the subscription ends when this
        // component is disabled, and each enable makes it again.
        disposable = new CompositeDisposable();
        MessageBroker.Default.Receive<MessageBase> ().Where (msg => msg.id == GameShareData.EVENT_PIE_CONTROLL_HIDE).Subscribe (msg => {
            isActive = false;
            Hide();
        }).AddTo (disposable);
    }

    void OnDisable () {
        disposable.Dispose();
    }
    
    private void OnClick (int buttonId) {
        AudioService.Instance.PlayButton();

        if (buttonId == pieButton.GetInstanceID()) {
            // isActive changes first because PieSetActive reads it, both directly here and from
            // Hide's completion callback.
            if (isActive) {
                isActive = false;
                Hide();
            } else {
                isActive = true;
                // Objects are reactivated before Show starts their grow tweens, so they are
                // visible while scaling up.
                PieSetActive();
                Show();
            }
        }
        else if (buttonId == creature.GetInstanceID()) {
            // Past the last level, this button leads to Leveling only when the saved map values
            // summed over all species reach 2, with PlayerPrefs giving 0 for unsaved keys. For
            // example, species stored as 1, 1 and unsaved sum to 2 and switch scenes, while a
            // single 1 shows a toast.
            if (GameRoot.Instance.level > XmlManager.Instance.GetLevelCount()) {
                List<MapSpecie> species = XmlManager.Instance.GetSpecies();

                int count = 0;

                for (int i = 0; i < species.Count; i++) {
                    count += PlayerPrefs.GetInt("mapSave" + species[i].id);
                }

                if (count >= 2) {
                    GameRoot.Instance.SwitchScene("Leveling");
                } else {
                    MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TOAST, "Not now!"));
                }
            } else {
                GameRoot.Instance.SwitchScene("Creature");
            }

            // The ring closes whether the scene switched or a toast was shown.
            isActive = false;
            Hide();
        }
        else if (buttonId == evolution.GetInstanceID()) {
            GameRoot.Instance.SwitchScene("Evolution");
            isActive = false;
            Hide();
        }
        else if (buttonId == map.GetInstanceID()) {
            // The map scene opens only after the player is past the last level; otherwise a toast
            // explains why.
            if (GameRoot.Instance.level > XmlManager.Instance.GetLevelCount()) {
                GameRoot.Instance.SwitchScene("Map");
            } else {
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TOAST, "You must evolve first!"));
            }
            
            isActive = false;
            Hide();
        }
        else if (buttonId == settings.GetInstanceID()) {
            // Settings toggles a panel through messages and, unlike the other options, leaves the
            // ring open.
            if (!isSettings) {
                isSettings = true;
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_SETTINGS, true));
            } else {
                isSettings = false;
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_SETTINGS, false));
            }
        }
    }

    private void Show () {
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, true));

        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_MAP_PREVIEW, true));

        // Every tween here sets its start value, so an open begins from collapsed even if a close
        // was still running.
        backgroundRect.DOScale(Vector3.one, animationTime).ChangeStartValue(Vector3.zero); 

        mapRect.DOScale(Vector3.one, animationTime).ChangeStartValue(Vector3.zero);
        
        creatureRect.DOScale(Vector3.one, animationTime).ChangeStartValue(Vector3.zero);
        
        evolutionRect.DOScale(Vector3.one, animationTime).ChangeStartValue(Vector3.zero);

        settingsRect.DOScale(Vector3.one, animationTime).ChangeStartValue(Vector3.zero);

        mapRect.DOAnchorPos(mapVector, animationTime).ChangeStartValue(Vector2.zero);

        creatureRect.DOAnchorPos(creatureVector, animationTime).ChangeStartValue(Vector2.zero);

        evolutionRect.DOAnchorPos(evolutionVector, animationTime).ChangeStartValue(Vector2.zero);

        settingsRect.DOAnchorPos(settingsVector, animationTime).ChangeStartValue(Vector2.zero);
    }

    private void Hide () {
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, false));

        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_MAP_PREVIEW, false));

        backgroundRect.DOScale(Vector3.zero, animationTime).ChangeStartValue(Vector3.one);

        mapRect.DOScale(Vector3.zero, animationTime).ChangeStartValue(Vector3.one);

        creatureRect.DOScale(Vector3.zero, animationTime).ChangeStartValue(Vector3.one);

        evolutionRect.DOScale(Vector3.zero, animationTime).ChangeStartValue(Vector3.one);

        // Only this tween gets the completion callback; all share animationTime, so PieSetActive
        // runs when the shrink ends and, with isActive false, deactivates everything.
        settingsRect.DOScale(Vector3.zero, animationTime).ChangeStartValue(Vector3.one).OnComplete(() => {
            PieSetActive();
        });

        // These slides have no start value and begin from wherever each button currently sits.
        mapRect.DOAnchorPos(Vector2.zero, animationTime);
        
        creatureRect.DOAnchorPos(Vector2.zero, animationTime);
        
        evolutionRect.DOAnchorPos(Vector2.zero, animationTime);

        settingsRect.DOAnchorPos(Vector2.zero, animationTime);
        
        // Closing always hides settings, so the next settings tap opens them again.
        isSettings = false;
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_SETTINGS, false));
    }

    private void PieSetActive () {
        // Reads isActive when called, so a callback from an earlier close does not deactivate a
        // ring that has been reopened.
        background.gameObject.SetActive(isActive);
        map.gameObject.SetActive(isActive);
        creature.gameObject.SetActive(isActive);
        evolution.gameObject.SetActive(isActive);
        settings.gameObject.SetActive(isActive);
    }
}
