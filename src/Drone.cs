using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// Bonus drone. A launch message shows its button, and one tap hands out what that launch offered:
/// a free drone sends its screen position as a free drone click, an ad drone starts a rewarded
/// video (the reward comes back as the ad-finished message) and a rate-us drone opens the rate-us
/// panel. Keep this component off the button's object, because hiding the button must not stop it.
/// </summary>
public class Drone : MonoBehaviour
{
    public Button btnDrone;
    public Text txtOffer;

    /// <summary>
    /// One of the GameShareData DRONE_TYPE_* values, set by the last launch.
    /// </summary>
    private string droneType;

    private CompositeDisposable disposables;

    void Start()
    {
        btnDrone.onClick.AddListener(() => OnClick());

        Hide();
    }

    void OnEnable()
    {
        disposables = new CompositeDisposable();

        // OnMessage picks the launch and disable messages out of all the others.
        MessageBroker.Default.Receive<MessageBase>().Subscribe(msg => {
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
            case GameShareData.EVENT_DRONE_LAUNCH_AD:
                // The payload is the offer text, e.g. "Watch the ad to get a boost!".
                Show(GameShareData.DRONE_TYPE_AD, msg.data as string);
                break;
            case GameShareData.EVENT_DRONE_LAUNCH_FREE:
                Show(GameShareData.DRONE_TYPE_FREE, string.Empty);
                break;
            case GameShareData.EVENT_DRONE_LAUNCH_RATE_US:
                Show(GameShareData.DRONE_TYPE_RATE_US, string.Empty);
                break;
            case GameShareData.EVENT_DISABLE_DRONE:
                Hide();
                break;
        }
    }

    private void OnClick()
    {
        if (droneType == GameShareData.DRONE_TYPE_FREE)
        {
            // Receivers unbox a Vector2 screen position and spawn the bonus there; on an overlay
            // canvas the button's position is in screen pixels.
            Vector2 dronePosition = btnDrone.transform.position;
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_FREE_DRONE_CLICKED, dronePosition));
        }
        else if (droneType == GameShareData.DRONE_TYPE_AD)
        {
            if (BGMediationService.Instance.IsAvailable())
            {
                BGMediationService.Instance.Show();
            }
            else
            {
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TOAST, "Ooops! Your ad is not ready yet."));
            }
        }
        else if (droneType == GameShareData.DRONE_TYPE_RATE_US)
        {
            // RateUsView casts the payload to bool; true opens the panel.
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_RATE_US, true));
        }

        Hide();
    }

    private void Show(string type, string offer)
    {
        droneType = type;
        txtOffer.text = offer;
        // Only an ad drone shows an offer.
        txtOffer.gameObject.SetActive(type == GameShareData.DRONE_TYPE_AD);
        btnDrone.gameObject.SetActive(true);
    }

    private void Hide()
    {
        btnDrone.gameObject.SetActive(false);
        txtOffer.gameObject.SetActive(false);
    }
}
