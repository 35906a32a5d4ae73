/*
 * Runs a boost shop panel that slides on and off screen, publishes boost purchase requests and
 * invite-window changes over the UniRx MessageBroker, and repaints levels and prices about every
 * tenth of a second. Start wires every button to OnClick by instance ID and starts the repeating
 * refresh. OnClick is the single dispatcher: it decides by ID which message to publish, or whether
 * to call Show or Hide. The panel never changes levels or relics itself; RefreshNumbers only reads
 * GameRoot and XmlManager, so a purchase handled elsewhere appears on the next poll.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UniRx;
using UnityEngine.UI;

/// <summary>
/// Slide-in boost shop panel: routes every button through OnClick, publishes purchase and window
/// messages, and keeps relic counts and boost costs on screen by polling.
/// </summary>
public class BoostUpgrade : MonoBehaviour
{
    /// <summary>
    /// The RectTransform moved by Show and Hide; both rewrite its anchors on every move, so anchors
    /// set in the scene only hold until the first toggle.
    /// </summary>
    public RectTransform transformUpgrade;

    /// <summary>
    /// Toggles the sliding panel, and is the only button that changes isActive.
    /// </summary>
    public Button btnUpgrade;
    /// <summary>
    /// Opens fbWindow rather than buying anything.
    /// </summary>
    public Button btnRelics;

    /// <summary>
    /// close and close2 run identical branches in OnClick: clear the blur and hide fbWindow.
    /// </summary>
    public Button close;
    public Button close2;
    /// <summary>
    /// Requests a friend invite, then closes fbWindow.
    /// </summary>
    public Button addFriends;
    public GameObject fbWindow;
    /// <summary>
    /// Shows GameRoot relics, rewritten on each poll.
    /// </summary>
    public Text amountOfRelics;

    /// <summary>
    /// Each boost button needs children at index 1 and 3 that carry a Text component, because
    /// RefreshNumbers writes the cost and level there; a different child order breaks the refresh.
    /// </summary>
    public Button btnBoostHealth;
    public Button btnBoostHealthAuto;
    public Button btnBoostDamage;
    public Button btnBoostDamageAuto;
    public Button btnBoostClickAuto;
    public Button btnBoostRage;
    public Button btnBoostMeteor;
    public Button btnBoostWave;

    /// <summary>
    /// True after the panel was last shown, false after it was hidden or before any toggle; decides
    /// whether btnUpgrade calls Show or Hide.
    /// </summary>
    private bool isActive;
    /// <summary>
    /// Show pins the panel to the top edge (anchor y of 1 on both corners) and tweens it from 1720
    /// units below that edge to flush with it.
    /// </summary>
    private Vector2 vectorMinShow = new Vector2(0f, 1f);
    private Vector2 vectorMaxShow = new Vector2(1f, 1f);
    private Vector2 vectorShow = new Vector2(0f, 0f);
    private Vector2 vectorShowStart = new Vector2(0f, -1720f);
    /// <summary>
    /// Hide pins the panel to the bottom edge and tweens its anchored position from y 1920 down to
    /// y 180, both measured upward from that edge.
    /// </summary>
    private Vector2 vectorMinHide = new Vector2(0f, 0f);
    private Vector2 vectorMaxHide = new Vector2(1f, 0f);
    private Vector2 vectorHide = new Vector2(0f, 180f);
    private Vector2 vectorHideStart = new Vector2(0f, 1920f);

    /// <summary>
    /// Duration in seconds shared by both slide tweens.
    /// </summary>
    private const float animationTime = 0.5f;

    /// <summary>
    /// Holds the refresh timer subscription, which OnDestroy disposes.
    /// </summary>
    private CompositeDisposable disposable;

    private void Start()
    {
        disposable = new CompositeDisposable();
        // When the stored level is at or below the level count, the panel deactivates itself.
        // Start still runs to its end, so the buttons and the poll are wired in both cases.
        if (GameRoot.Instance.level <= XmlManager.Instance.GetLevelCount())
        {
            gameObject.SetActive(false);
        }           
        
        // Each subscription passes its own button's instance ID, and OnClick finds the branch by
        // comparing that ID against each field in turn.
        btnUpgrade.OnClickAsObservable().Subscribe(_ =>
        {
            OnClick(btnUpgrade.GetInstanceID());
        });

        btnRelics.OnClickAsObservable().Subscribe(_ =>
        {
            OnClick(btnRelics.GetInstanceID());
        });

        btnBoostHealth.OnClickAsObservable().Subscribe(_ =>
        {
            OnClick(btnBoostHealth.GetInstanceID());
        });
    
        btnBoostHealthAuto.OnClickAsObservable().Subscribe(_ =>
        {
            OnClick(btnBoostHealthAuto.GetInstanceID());
        });
        
        btnBoostDamage.OnClickAsObservable().Subscribe(_ =>
        {
            OnClick(btnBoostDamage.GetInstanceID());
        });

        btnBoostDamageAuto.OnClickAsObservable().Subscribe(_ =>
        {
            OnClick(btnBoostDamageAuto.GetInstanceID());
        });

        btnBoostClickAuto.OnClickAsObservable().Subscribe(_ =>
        {
            OnClick(btnBoostClickAuto.GetInstanceID());
        });

        btnBoostRage.OnClickAsObservable().Subscribe(_ =>
        {
            OnClick(btnBoostRage.GetInstanceID());
        });

        btnBoostMeteor.OnClickAsObservable().Subscribe(_ =>
        {
            OnClick(btnBoostMeteor.GetInstanceID());
        });

        btnBoostWave.OnClickAsObservable().Subscribe(_ =>
        {
            OnClick(btnBoostWave.GetInstanceID());
        });

        close.OnClickAsObservable().Subscribe(_ =>
        {
            OnClick(close.GetInstanceID());
        });

        close2.OnClickAsObservable().Subscribe(_ =>
        {
            OnClick(close2.GetInstanceID());
        });

        addFriends.OnClickAsObservable().Subscribe(_ =>
        {
            OnClick(addFriends.GetInstanceID());
        });

        // Because of this, the first btnUpgrade click after Start always calls Show.
        isActive = false;

        // Timer fires once after 0.1 s and then completes; RepeatSafe resubscribes on completion,
        // which gives a refresh roughly every 0.1 s until the subscription is disposed.
        Observable
            .Timer(TimeSpan.FromSeconds(0.1f)).RepeatSafe()
            .Subscribe(_ => { RefreshNumbers(); })
            .AddTo(disposable);
        
    }

    /// <summary>
    /// The polling lives as long as the panel, because Start runs only once; a panel hidden and
    /// shown again still has current numbers.
    /// </summary>
    private void OnDestroy()
    {
        disposable.Dispose();
    }

    /// <summary>
    /// Plays the button sound first for every ID, then checks the IDs in order; the first match
    /// wins, and an ID that matches no field only plays the sound.
    /// </summary>
    private void OnClick(int buttonId)
    {
        AudioService.Instance.PlayButton();
        if (buttonId == btnUpgrade.GetInstanceID())
        {
            if (isActive)
            {
                isActive = false;
                Hide();
            }
            else
            {
                isActive = true;
                // The pie menu is hidden before the panel slides in.
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_PIE_CONTROLL_HIDE));
                Show();
            }
                
        }
        else if (buttonId == btnBoostHealth.GetInstanceID())
        {
            // Each boost branch publishes EVENT_BOOST_UPGRADE with the same key string that
            // RefreshNumbers looks up for that button, so rename both together.
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BOOST_UPGRADE, "boostHealth"));
        }
        else if (buttonId == btnBoostHealthAuto.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BOOST_UPGRADE, "boostHealthAuto"));
        }
        else if (buttonId == btnBoostDamage.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BOOST_UPGRADE, "boostDamage"));
        }
        else if (buttonId == btnBoostDamageAuto.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BOOST_UPGRADE, "boostDamageAuto"));
        }
        else if (buttonId == btnBoostClickAuto.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BOOST_UPGRADE, "boostClickAuto"));
        }
        else if (buttonId == btnBoostRage.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BOOST_UPGRADE, "boostRage"));
        }
        else if (buttonId == btnBoostMeteor.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BOOST_UPGRADE, "boostMeteor"));
        }
        else if (buttonId == btnBoostWave.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BOOST_UPGRADE, "boostWave"));
        }
        else if (buttonId == btnRelics.GetInstanceID())
        {
            // Opening the invite window also hides the pie menu and sends EVENT_BLUR with true;
            // every way of closing it sends false.
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_PIE_CONTROLL_HIDE));
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, true));
            fbWindow.SetActive(true);
        }
        else if (buttonId == close.GetInstanceID())
        {
            // Closing clears the blur but publishes nothing to bring the pie menu back.
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, false));
            fbWindow.SetActive(false);
        }        
        else if (buttonId == close2.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, false));
            fbWindow.SetActive(false);
        }
        else if (buttonId == addFriends.GetInstanceID())
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, false));
            // The blur is cleared before the invite call, and the window closes after it, the same
            // way the close buttons close it.
            FacebookManager.Instance.InviteFriends();
            fbWindow.SetActive(false);
        }
    }

    /// <summary>
    /// Repaints the relic count and, for each of the eight boosts, its current level and the cost
    /// of its next level. GetBoost is asked for level + 1: with levelBoostHealth at 2 it looks up
    /// level 3, shows "Level:2" and "-" plus that entry's cost. A null result means there is no
    /// next entry, and the button shows "Maximum level".
    /// </summary>
    private void RefreshNumbers()
    {
        amountOfRelics.text = GameRoot.Instance.relics.ToString();
        Boost boost;  
        Text t;

        boost = XmlManager.Instance.GetBoost("boostHealth", GameRoot.Instance.levelBoostHealth + 1);
        // Child 3 holds the level label and child 1 the cost label; every boost button below
        // relies on the same layout.
        t = btnBoostHealth.transform.GetChild(3).GetComponent<Text>();
        t.text = "Level:" + GameRoot.Instance.levelBoostHealth.ToString();

        t = btnBoostHealth.transform.GetChild(1).GetComponent<Text>();
        if (boost != null)
        {
            // The cost is shown with a leading minus, as an amount to be spent.
            t.text = "-" + boost.cost.ToString();
        }
        else
        {
            t.text = "Maximum level";
        }

        boost = XmlManager.Instance.GetBoost("boostHealthAuto", GameRoot.Instance.levelBoostHealthAuto + 1);
        t = btnBoostHealthAuto.transform.GetChild(3).GetComponent<Text>();
        t.text = "Level:" + GameRoot.Instance.levelBoostHealthAuto.ToString();

        t = btnBoostHealthAuto.transform.GetChild(1).GetComponent<Text>();
        if (boost != null)
        {
            t.text = "-" + boost.cost.ToString();
        }
        else
        {
            t.text = "Maximum level";
        }

        boost = XmlManager.Instance.GetBoost("boostDamage", GameRoot.Instance.levelBoostDamage + 1);
        t = btnBoostDamage.transform.GetChild(3).GetComponent<Text>();
        t.text = "Level:" + GameRoot.Instance.levelBoostDamage.ToString();

        t = btnBoostDamage.transform.GetChild(1).GetComponent<Text>();
        if (boost != null)
        {
            t.text = "-" + boost.cost.ToString();
        }
        else
        {
            t.text = "Maximum level";
        }

        boost = XmlManager.Instance.GetBoost("boostDamageAuto", GameRoot.Instance.levelBoostDamageAuto + 1);
        t = btnBoostDamageAuto.transform.GetChild(3).GetComponent<Text>();
        t.text = "Level:" + GameRoot.Instance.levelBoostDamageAuto.ToString();

        t = btnBoostDamageAuto.transform.GetChild(1).GetComponent<Text>();
        if (boost != null)
        {
            t.text = "-" + boost.cost.ToString();
        }
        else
        {
            t.text = "Maximum level";
        }

        boost = XmlManager.Instance.GetBoost("boostClickAuto", GameRoot.Instance.levelBoostClickAuto + 1);
        t = btnBoostClickAuto.transform.GetChild(3).GetComponent<Text>();
        t.text = "Level:" + GameRoot.Instance.levelBoostClickAuto.ToString();

        t = btnBoostClickAuto.transform.GetChild(1).GetComponent<Text>();
        if (boost != null)
        {
            t.text = "-" + boost.cost.ToString();
        }
        else
        {
            t.text = "Maximum level";
        }

        boost = XmlManager.Instance.GetBoost("boostRage", GameRoot.Instance.levelBoostRage + 1);
        t = btnBoostRage.transform.GetChild(3).GetComponent<Text>();
        t.text = "Level:" + GameRoot.Instance.levelBoostRage.ToString();

        t = btnBoostRage.transform.GetChild(1).GetComponent<Text>();
        if (boost != null)
        {
            t.text = "-" + boost.cost.ToString();
        }
        else
        {
            t.text = "Maximum level";
        }

        boost = XmlManager.Instance.GetBoost("boostMeteor", GameRoot.Instance.levelBoostMeteor + 1);
        t = btnBoostMeteor.transform.GetChild(3).GetComponent<Text>();
        t.text = "Level:" + GameRoot.Instance.levelBoostMeteor.ToString();

        t = btnBoostMeteor.transform.GetChild(1).GetComponent<Text>();
        if (boost != null)
        {
            t.text = "-" + boost.cost.ToString();
        }
        else
        {
            t.text = "Maximum level";
        }

        boost = XmlManager.Instance.GetBoost("boostWave", GameRoot.Instance.levelBoostWave + 1);
        t = btnBoostWave.transform.GetChild(3).GetComponent<Text>();
        t.text = "Level:" + GameRoot.Instance.levelBoostWave.ToString();

        t = btnBoostWave.transform.GetChild(1).GetComponent<Text>();
        if (boost != null)
        {
            t.text = "-" + boost.cost.ToString();
        }
        else
        {
            t.text = "Maximum level";
        }
    }

    /// <summary>
    /// Anchors are switched before the tween because anchoredPosition is measured from them.
    /// ChangeStartValue makes every slide begin from the same off-screen point rather than from the
    /// current position.
    /// </summary>
    private void Show()
    {
        transformUpgrade.anchorMin = vectorMinShow;
        transformUpgrade.anchorMax = vectorMaxShow;
        transformUpgrade.DOAnchorPos(vectorShow, animationTime)
            .ChangeStartValue(vectorShowStart);
    }

    /// <summary>
    /// Mirrors Show: the bottom anchors give the 1920 and 180 offsets their meaning.
    /// </summary>
    private void Hide()
    {
        transformUpgrade.anchorMin = vectorMinHide;
        transformUpgrade.anchorMax = vectorMaxHide;
        transformUpgrade.DOAnchorPos(vectorHide, animationTime)
            .ChangeStartValue(vectorHideStart);
    }

}
