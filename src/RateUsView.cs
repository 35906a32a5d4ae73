/*
 * Runs a five-star rating panel that opens and closes on message-broker events and stores the
 * player's final answer in PlayerPrefs. Star buttons only record a score and light the stars up to
 * the chosen one. The rate button logs the score, and a score of 5 calls the store rating and
 * saves 1 so that Show never opens the panel again. Decline saves 2 with the same effect, while
 * later only hides. Every button goes through OnClick, which tells the buttons apart by their
 * Unity instance IDs.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class RateUsView : MonoBehaviour
{
    public GameObject panelRateUs;

    public Button btnStar1;
    public Button btnStar2;
    public Button btnStar3;
    public Button btnStar4;
    public Button btnStar5;
    public Button btnRate;
    public Button btnDecline;
    public Button btnLater;

    public Sprite imgStarActive;
    public Sprite imgStarInactive;

    /// <summary>
    /// Holds a score from 0 to 5, where 0 means no star has been picked. It is set to 0 only in
    /// Start, so hiding and reopening the panel keeps the last pick.
    /// </summary>
    private int rateResult;

    /// <summary>
    /// A new set is created in each OnEnable and disposed in OnDisable, so the broker subscriptions
    /// last only while the object is enabled.
    /// </summary>
    private CompositeDisposable disposables;

    void Start()
    {
        // Add Listener for Rate US Buttons
        btnStar1.onClick.AddListener(() => {
            // Each listener passes its own button's instance ID, and OnClick compares that ID
            // against the same buttons to choose a branch.
            OnClick(btnStar1.GetInstanceID());
        });
        btnStar2.onClick.AddListener(() => {
            OnClick(btnStar2.GetInstanceID());
        });
        btnStar3.onClick.AddListener(() => {
            OnClick(btnStar3.GetInstanceID());
        });
        btnStar4.onClick.AddListener(() => {
            OnClick(btnStar4.GetInstanceID());
        });
        btnStar5.onClick.AddListener(() => {
            OnClick(btnStar5.GetInstanceID());
        });
        btnRate.onClick.AddListener(() => {
            OnClick(btnRate.GetInstanceID());
        });
        btnDecline.onClick.AddListener(() => {
            OnClick(btnDecline.GetInstanceID());
        });
        btnLater.onClick.AddListener(() => {
            OnClick(btnLater.GetInstanceID());
        });

        // Set All Button to Deactive
        btnStar1.GetComponent<Image>().sprite = imgStarInactive;
        btnStar2.GetComponent<Image>().sprite = imgStarInactive;
        btnStar3.GetComponent<Image>().sprite = imgStarInactive;
        btnStar4.GetComponent<Image>().sprite = imgStarInactive;
        btnStar5.GetComponent<Image>().sprite = imgStarInactive;

        // No star counts as selected until a star button is clicked, so pressing rate first only
        // reaches the "please rate first" case.
        rateResult = 0;

        Hide();
    }

    void OnEnable()
    {
        disposables = new CompositeDisposable();

        MessageBroker.Default.Receive<MessageBase> ().Where(msg => msg.id == GameShareData.EVENT_RATE_US).Subscribe(msg => {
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
            case GameShareData.EVENT_RATE_US:
                // The cast requires the payload to be a bool. Any other type makes it throw.
                var openRateUs = (bool)msg.data;

                if (openRateUs)
                {
                    Show();
                }
                else
                {
                    Hide();
                }
                break;
            case GameShareData.EVENT_CLOSE_WINDOWS:
                GameRoot.Instance.windowIsActive = false;
                Hide();
                break;
        }
    }

    private void OnClick(int buttonId)
    {
        AudioService.Instance.PlayButton();

        // Star n lights stars 1 through n, dims the rest and sets rateResult to n. For example,
        // star 3 makes stars 1–3 active and stars 4–5 inactive.
        if (buttonId == btnStar1.GetInstanceID())
        {
            btnStar1.GetComponent<Image>().sprite = imgStarActive;
            btnStar2.GetComponent<Image>().sprite = imgStarInactive;
            btnStar3.GetComponent<Image>().sprite = imgStarInactive;
            btnStar4.GetComponent<Image>().sprite = imgStarInactive;
            btnStar5.GetComponent<Image>().sprite = imgStarInactive;

            rateResult = 1;
        }
        else if (buttonId == btnStar2.GetInstanceID())
        {
            btnStar1.GetComponent<Image>().sprite = imgStarActive;
            btnStar2.GetComponent<Image>().sprite = imgStarActive;
            btnStar3.GetComponent<Image>().sprite = imgStarInactive;
            btnStar4.GetComponent<Image>().sprite = imgStarInactive;
            btnStar5.GetComponent<Image>().sprite = imgStarInactive;

            rateResult = 2;
        }
        else if (buttonId == btnStar3.GetInstanceID())
        {
            btnStar1.GetComponent<Image>().sprite = imgStarActive;
            btnStar2.GetComponent<Image>().sprite = imgStarActive;
            btnStar3.GetComponent<Image>().sprite = imgStarActive;
            btnStar4.GetComponent<Image>().sprite = imgStarInactive;
            btnStar5.GetComponent<Image>().sprite = imgStarInactive;

            rateResult = 3;
        }
        else if (buttonId == btnStar4.GetInstanceID())
        {
            btnStar1.GetComponent<Image>().sprite = imgStarActive;
            btnStar2.GetComponent<Image>().sprite = imgStarActive;
            btnStar3.GetComponent<Image>().sprite = imgStarActive;
            btnStar4.GetComponent<Image>().sprite = imgStarActive;
            btnStar5.GetComponent<Image>().sprite = imgStarInactive;

            rateResult = 4;
        }
        else if (buttonId == btnStar5.GetInstanceID())
        {
            btnStar1.GetComponent<Image>().sprite = imgStarActive;
            btnStar2.GetComponent<Image>().sprite = imgStarActive;
            btnStar3.GetComponent<Image>().sprite = imgStarActive;
            btnStar4.GetComponent<Image>().sprite = imgStarActive;
            btnStar5.GetComponent<Image>().sprite = imgStarActive;

            rateResult = 5;
        }
        else if (buttonId == btnRate.GetInstanceID())
        {
            // The score is logged as text before the switch, so a press with no star picked is
            // logged as "0".
            BGGameAnalytics.Instance.LogRateUs(rateResult.ToString());

            // Only a score of 5 opens the store rating and saves 1. Scores 1 to 4 hide the panel
            // without saving, so it can open again later. A score of 0 leaves it open.
            switch(rateResult)
            {
                case 5 :
                    BGPlayServices.Instance.RateUs();
                    SaveResult(1);
                    Hide();
                    break;
                case 4 :
                    Hide();
                    break;
                case 3 :
                    Hide();
                    break;
                case 2 :
                    Hide();
                    break;
                case 1 :
                    Hide();
                    break;
                case 0 :
                    Debug.Log("please rate first");
                    break;
                default:
                    break;
            }

            // The rated event is published for either scene whatever the score, including 0 when
            // the panel stayed open.
            if (GameRoot.Instance.GetCurrentSceneName() == "Creature")
            {
                // The Creature scene grants the ad boost
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_RATE_US_RATED));
            }
            else if (GameRoot.Instance.GetCurrentSceneName() == "Leveling")
            {
                // The Leveling scene starts both tap boosts
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_RATE_US_RATED));
            }
        }
        else if (buttonId == btnDecline.GetInstanceID())
        {
            // Save to Player Prefs
            SaveResult(2);
            // Saving 2 makes GetResult nonzero, so later EVENT_RATE_US requests no longer open the
            // panel.
            Hide();
        }
        else if (buttonId == btnLater.GetInstanceID())
        {
            Hide();
        }
    }

    //---------------------------------
    // Additional Function
    //---------------------------------

    // Open The Window
    private void Show()
    {
        // Any saved answer blocks the panel. Only 0 lets it open, and 0 is also what GetResult
        // returns when the key has never been written.
        if (GetResult() == 0)
        {
            GameRoot.Instance.windowIsActive = true;

            panelRateUs.SetActive(true);

            // Show publishes top-bar true and blur true. Hide publishes top-bar false but sends no
            // blur event.
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TOP_BAR, true));
            
            // Enable Blur
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_BLUR, true));
        }
    }

    // Close The Window
    private void Hide()
    {
        // Also runs on EVENT_CLOSE_WINDOWS and at Start, so it clears windowIsActive even if another
        // window set it.
        GameRoot.Instance.windowIsActive = false;
        panelRateUs.SetActive(false);
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TOP_BAR, false));
    }

    // Save Result
    private void SaveResult(int result)
    {
        // The key holds 0 for no answer, 1 for rated with five stars, or 2 for declined. Save
        // writes it to disk at once.
        PlayerPrefs.SetInt("PLAYER_PREFS_RATE_US", result);
        PlayerPrefs.Save();
    }

    // Get Result
    private int GetResult()
    {
        return PlayerPrefs.GetInt("PLAYER_PREFS_RATE_US", 0);
    }
}
