/*
 * Drives the world-map screen. Start wires each fixed button's click through UniRx into one
 * OnClick dispatcher, which plays the button sound and then either handles the click itself
 * (closing panels or the watch-ad window) or publishes a MessageBroker message, such as a map
 * click carrying the button's name. Other code pushes state in through the Render, Show, Hide and
 * AddScrollItem methods, which recolor and blink map regions with DOTween, load character prefabs
 * asynchronously into preview containers and build scroll-list entries. Opening and closing
 * windows sets GameRoot's windowIsActive flag and publishes a blur message with true or false.
 * MessageBase is the payload for all these messages.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;
using System;

public class MapView : MonoBehaviour
{
    public Image imgPopulation;
    public Text txtPopulation;
    public Button boostMapPopulation;

    public GameObject windowWatchAd;
    public Button watchButton;
    public Button closeButton;
    public Button closeButton2;

    public Image imgIdleIcon;
    public Text txtIdlePopulation;

    /// <summary>
    /// Each button's object name is its map id; RenderSpecieMap matches on it and map clicks
    /// publish it.
    /// </summary>
    public Button[] btnMapArray;
    /// <summary>
    /// Start replaces whatever the inspector held with an empty list, so the list holds only
    /// buttons that AddScrollItemCoroutine adds for unconquered entries.
    /// </summary>
    public List<Button> btnScrollItemList;
    public GameObject panelPreview;
    public Button btnPreview;
    public Text txtPreviewPopulation;
    public RectTransform characterContainer;
    public Button btnAttack;
    public Image btnIcon;
    public Text txtPopulationNeed;

    public GameObject panelPreviewSelf;
    public Button btnPreviewSelf;
    public RectTransform characterContainerSelf;

    public RectTransform scrollContent;
    public GameObject scrollItem;

    /// <summary>
    /// The instance in the attack preview's container; RefreshCharacterCoroutine destroys it and
    /// makes a new one each time.
    /// </summary>
    private GameObject character;

    private void Start()
    {
        windowWatchAd.SetActive(false);

        boostMapPopulation.OnClickAsObservable().Subscribe(_ => {
            OnClick(boostMapPopulation.GetInstanceID());
        });

        btnPreview.OnClickAsObservable().Subscribe(_ => {
            OnClick(btnPreview.GetInstanceID());
        });

        btnAttack.OnClickAsObservable().Subscribe(_ => {
            OnClick(btnAttack.GetInstanceID());
        });
        watchButton.OnClickAsObservable().Subscribe(_ => {
            OnClick(watchButton.GetInstanceID());
        });
        closeButton.OnClickAsObservable().Subscribe(_ => {
            OnClick(closeButton.GetInstanceID());
        });
        closeButton2.OnClickAsObservable().Subscribe(_ => {
            OnClick(closeButton2.GetInstanceID());
        });
        btnPreviewSelf.OnClickAsObservable().Subscribe(_ => {
            OnClick(btnPreviewSelf.GetInstanceID());
        });
        for (int i = 0; i < btnMapArray.Length; i++)
        {
            // Copying into a variable declared inside the loop gives each lambda its own button;
            // capturing i would leave every lambda reading the final value.
            Button btn = btnMapArray[i];
            btn.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    OnClick(btn.GetInstanceID());
                });
        }
        btnScrollItemList = new List<Button>();


        // Entering the map puts the music in its base state, which also fades out the fight loop.
        AudioService.Instance.MusicSwitchScene("Leveling");
    }

    /// <summary>
    /// Matches the clicked button by instance id against the fixed buttons in order, and searches
    /// the map and scroll buttons only when none of those matched.
    /// </summary>
    void OnClick(int buttonId)
    {
        AudioService.Instance.PlayButton();

        if(buttonId == btnPreview.GetInstanceID())
        {
            HidePanelPreview();
        }
        else if(buttonId == btnAttack.GetInstanceID())
        {
            // The attack message carries no data; listeners must already know which map is
            // previewed.
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_MAP_ATTACK, null));
        }
        else if(buttonId == boostMapPopulation.GetInstanceID())
        {
            // This button only sets the flag; it does not open windowWatchAd.
            GameRoot.Instance.windowIsActive = true;
            
        }
        else if(buttonId == watchButton.GetInstanceID())
        {
            
            if(BGMediationService.Instance.IsAvailable())
            {
                BGMediationService.Instance.Show();
            }
            else
            {
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TOAST, "Ooops! Your ad is not ready yet."));
            }
            // The window closes and the blur clears whether or not an ad was available.
            windowWatchAd.SetActive(false);
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, false));
            
            GameRoot.Instance.windowIsActive = false;
        }
        else if(buttonId == closeButton.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, false));
            
            GameRoot.Instance.windowIsActive = false;
            windowWatchAd.SetActive(false);
        }
        else if(buttonId == closeButton2.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, false));
            
            GameRoot.Instance.windowIsActive = false;
            windowWatchAd.SetActive(false);
        }
        else if(buttonId == btnPreviewSelf.GetInstanceID())
        {
            HidePanelPreviewSelf();
        }
        else
        {
            // Scroll buttons are renamed to their map id in AddScrollItemCoroutine, so both loops
            // publish a map id; instance ids are unique, so a click matches at most one button.
            for (int i = 0; i < btnMapArray.Length; i++)
            {
                if(buttonId == btnMapArray[i].GetInstanceID())
                {
                    MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_MAP_CLICK, btnMapArray[i].name));
                }
            }
            for (int i = 0; i < btnScrollItemList.Count; i++)
            {
                if(buttonId == btnScrollItemList[i].GetInstanceID())
                {
                    MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_MAP_CLICK, btnScrollItemList[i].name));
                }
            }
        }
    }

    public void ShowBoostButton()
    {
        boostMapPopulation.gameObject.SetActive(true);
    }

    public void HideBoostButton()
    {
        boostMapPopulation.gameObject.SetActive(false);
        windowWatchAd.SetActive(false);
    }

    public void RenderPopulationIcon(Sprite sprite)
    {
        imgPopulation.sprite = sprite;
    }

    public void RenderPopulationCount(float population)
    {
        // The cast truncates, so 1234.9 displays as "1234".
        txtPopulation.text = ((int)population).ToString();
    }

    /// <summary>
    /// Updates every button whose name equals mapId: it sets the fill color from hex, sets the icon
    /// on child 0, then starts any blink the flags call for.
    /// </summary>
    public void RenderSpecieMap(string mapId, string color, bool isInWar, bool recentlyConquered, string mapIcon)
    {
        for (int i = 0; i < btnMapArray.Length; i++)
        {
            if(mapId == btnMapArray[i].name)
            {
                Image imgMap = btnMapArray[i].GetComponent<Image>();
                // A new render stops the blinks of the one before.
                imgMap.DOKill();
                // Assigning the color after DOKill replaces whatever mid-blink shade the killed
                // tween left behind.
                imgMap.color = BGColor.HexToColor(color);
                btnMapArray[i].transform.GetChild(0).GetComponent<Image>().sprite = ResourceManager.Instance.GetSprite(mapIcon);

                if(isInWar)
                {
                    // Loops until the next render of this map.
                    ButtonColorBlink(btnMapArray[i]);
                }

                if(recentlyConquered)
                {
                    RecentlyConqueredBlink(btnMapArray[i]);
                }
            }
        }
    }

    /// <summary>
    /// The panel and blur appear at once, but the character, texts, button icon and signature sound
    /// are filled in only when the prefab load returns an asset; if it does not, the panel shows
    /// whatever it held before.
    /// </summary>
    public void ShowPanelPreview(MapSpecie mapSpecie, Character characterData, bool isRagnarok)
    {
        GameRoot.Instance.windowIsActive = true;
        panelPreview.SetActive(true);

        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, true));

        Character mapCharacter = XmlManager.Instance.GetCharacterById(mapSpecie.characterId);

        // Loads from a Prefabs folder under Resources, with the file name taken from the
        // character's prefabUI.
        Resources.LoadAsync<GameObject>("Prefabs/" + mapCharacter.prefabUI).AsAsyncOperationObservable()
        .Subscribe(x => { 
            if(x.asset)
            {
                
                GameObject characterObj = (x.asset as GameObject);
                
                // Instantiation waits for the end of the frame in a coroutine, which also removes
                // the previous preview character.
                StartCoroutine(RefreshCharacterCoroutine(characterObj));

                txtPreviewPopulation.text = mapSpecie.population.ToString();

                // A ragnarok attack shows the crown sprite instead of the attacker's preview
                // sprite.
                if(isRagnarok)
                {
                    btnIcon.sprite = ResourceManager.Instance.GetSprite("crown");
                }
                else
                {
                    btnIcon.sprite = ResourceManager.Instance.GetSprite(characterData.preview);
                }
                
                // For example, a populationCost of 50 displays as "-50".
                txtPopulationNeed.text = "-" + mapSpecie.populationCost.ToString();

                // The signature sound respects the player's sound toggle, like the button sounds.
                if(AudioService.Instance.GetSoundStatus())
                {
                    FMODUnity.RuntimeManager.PlayOneShot(mapSpecie.signatureSound, Vector3.zero); 
                }
            }
        });
    }

    public void HidePanelPreview()
    {
        GameRoot.Instance.windowIsActive = false;
        panelPreview.SetActive(false);

        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, false));
    }

    public void ShowPanelPreviewSelf(Character mapCharacter)
    {
        GameRoot.Instance.windowIsActive = true;
        panelPreviewSelf.SetActive(true);
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, true));

        // The new instance arrives asynchronously and replaces every character in the container,
        // so two quick opens leave one.
        if(characterContainerSelf.childCount > 0)
        {
            Destroy(characterContainerSelf.GetChild(0).gameObject);
        }

        Resources.LoadAsync<GameObject>("Prefabs/" + mapCharacter.prefabUI).AsAsyncOperationObservable()
                    .Subscribe(x => { 
                        if(x.asset)
                        {
                            GameObject characterObj = (x.asset as GameObject);
                            // Destroy takes effect at the end of the frame, so destroying children
                            // while iterating the container does not disturb the loop.
                            foreach (Transform child in characterContainerSelf)
                            {
                                Destroy(child.gameObject);
                            }
                            // This local hides the character field, so the self preview is tracked
                            // only as the container's child.
                            GameObject character = Instantiate(characterObj);
                            character.transform.SetParent(characterContainerSelf, false);
                        }
                    });
    }

    public void HidePanelPreviewSelf()
    {
        GameRoot.Instance.windowIsActive = false;
        panelPreviewSelf.SetActive(false);
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, false));
    }

    /// <summary>
    /// Waits for the end of the frame, destroys the previous preview instance, then instantiates
    /// the prefab under characterContainer; passing false keeps the prefab's local layout.
    /// </summary>
    IEnumerator RefreshCharacterCoroutine(GameObject characterObj)
    {
        yield return new WaitForEndOfFrame();

        DestroyObject(character);

        character = Instantiate(characterObj);
        character.transform.SetParent(characterContainer, false);
    }

    /// <summary>
    /// Creation is deferred to the end of the frame by a coroutine; entries are appended in the
    /// order of the calls.
    /// </summary>
    public void AddScrollItem(MapSpecie mapSpecie, bool isConquered)
    {
        StartCoroutine(AddScrollItemCoroutine(mapSpecie, isConquered));
    }

    IEnumerator AddScrollItemCoroutine(MapSpecie mapSpecie, bool isConquered)
    {
        yield return new WaitForEndOfFrame();

        Character mapCharacter = XmlManager.Instance.GetCharacterById(mapSpecie.characterId);

        // Children of the item prefab are addressed by index: 0 is the color image, 1 the preview
        // image, 2 the label, 3 the button, and 4 an object shown only for conquered entries.
        GameObject item = Instantiate(scrollItem, Vector3.zero, Quaternion.identity);
        item.transform.SetParent(scrollContent, false);

        item.transform.GetChild(0).GetComponent<Image>().color = BGColor.HexToColor(mapCharacter.color);
        item.transform.GetChild(1).GetComponent<Image>().sprite = ResourceManager.Instance.GetSprite(mapCharacter.preview);
        if(!isConquered)
        {
            item.transform.GetChild(2).GetComponent<Text>().text = mapCharacter.name + " - " + mapSpecie.population.ToString();
            // Renaming the button's object to the map id makes OnClick publish the map id, just as
            // for map buttons.
            item.transform.GetChild(3).name = mapSpecie.mapId;
            Button btn = item.transform.GetChild(3).GetComponent<Button>();

            btn.OnClickAsObservable()
            .Subscribe(_ => {
                OnClick(btn.GetInstanceID());
            });

            btnScrollItemList.Add(btn);
            item.transform.GetChild(4).gameObject.SetActive(false);
        }
        else
        {
            // Conquered entries get an empty label, a disabled button and no click subscription.
            item.transform.GetChild(2).GetComponent<Text>().text = string.Empty;
            Button btn = item.transform.GetChild(3).GetComponent<Button>();
            btn.interactable = false;
            item.transform.GetChild(4).gameObject.SetActive(true);
        }
        item.name = mapCharacter.name;
    }

    void ButtonColorBlink(Button btn)
    {
        Image img = btn.GetComponent<Image>();
        // SetLoops(-1) repeats forever with DOTween's default restart mode, fading to red over 0.9
        // s and snapping back, until the next render of this map kills it.
        img.DOColor(Color.red, 0.9f).SetLoops(-1).SetEase(Ease.Linear);
    }

    void RecentlyConqueredBlink(Button btn)
    {
        Image img = btn.GetComponent<Image>();
        Color col = img.color;
        // Five restart loops of 0.4 s give a 2-second blink. Because a restart loop ends on red,
        // OnComplete puts back the color captured before the tween.
        img.DOColor(Color.red, 0.4f).SetLoops(5).SetEase(Ease.Linear).OnComplete(() => img.color = col);
    }

    /// <summary>
    /// Reuses the watch-ad window as the welcome panel, showing the character's preview and the
    /// truncated population with the blur on.
    /// </summary>
    public void WelcomePanelShow(Character characterData, float population)
    {
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, true));

        windowWatchAd.SetActive(true);
        imgIdleIcon.sprite = ResourceManager.Instance.GetSprite(characterData.preview);
        txtIdlePopulation.text = ((int)population).ToString();
    }
}

/// <summary>
/// Message payload with a sender, an integer id and optional data; the private setters make it
/// fixed once constructed.
/// </summary>
public class MessageBase
{
    public static MessageBase Create(MonoBehaviour sender, int id, object data = null)
    {
        return new MessageBase(sender, id, data);
    }

    public MessageBase(MonoBehaviour sender, int id, object data)
    {
        this.sender = sender;
        this.id = id;
        this.data = data;
    }

    public MonoBehaviour sender { get; private set; }
    public int id { get; private set; }
    public object data { get; private set; }
}
