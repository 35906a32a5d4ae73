// Stand-in for the Fyber Unity plugin: a rewarded video is always available a frame after it is asked for, and plays to the end.
using System;
using UnityEngine;

namespace FyberPlugin
{
    public enum AdFormat
    {
        REWARDED_VIDEO
    }

    public class Settings
    {
    }

    public class Fyber
    {
        public static Fyber With(string appId)
        {
            // appId is ignored and no SDK is started; Start only returns an empty Settings.
            return new Fyber();
        }

        public Settings Start()
        {
            return new Settings();
        }
    }

    public class InstallReporter
    {
        public static InstallReporter Create(string appId)
        {
            return new InstallReporter();
        }

        public void Report()
        {
        }
    }

    public static class FyberCallback
    {
        public static event Action<string> NativeError;
        public static event Action<Ad> AdAvailable;
        public static event Action<AdResult> AdFinished;
        /// <summary>
        /// NativeError and RequestFail are never raised in this stub, so their handlers never run;
        /// the plugin raises them on native and request failures.
        /// </summary>
        public static event Action<RequestError> RequestFail;

        /// <summary>
        /// Runs the action in the Update step of a later frame than the current one.
        /// </summary>
        internal static void OnLaterFrame(Action action)
        {
            int frame = Time.frameCount;
            Action handler = null;
            handler = () =>
            {
                if (Time.frameCount > frame)
                {
                    PlayerLoop.Update -= handler;
                    action();
                }
            };
            PlayerLoop.Update += handler;
        }

        internal static void RaiseAdAvailable(Ad ad)
        {
            if (AdAvailable != null)
            {
                AdAvailable(ad);
            }
        }

        internal static void RaiseAdFinished(AdResult result)
        {
            if (AdFinished != null)
            {
                AdFinished(result);
            }
        }
    }

    public class Ad
    {
        public AdFormat AdFormat { get; internal set; }

        public void Start()
        {
            Debug.Log("Fyber: play rewarded video");
            AdResult result = new AdResult { Message = "CLOSE_FINISHED", AdFormat = AdFormat };
            FyberCallback.OnLaterFrame(() => FyberCallback.RaiseAdFinished(result));
        }
    }

    public class AdResult
    {
        public string Message { get; internal set; }

        public AdFormat AdFormat { get; internal set; }
    }

    public class RequestError
    {
        public string Description { get; internal set; }
    }

    public class RewardedVideoRequester
    {
        public static RewardedVideoRequester Create()
        {
            return new RewardedVideoRequester();
        }

        public void Request()
        {
            FyberCallback.OnLaterFrame(() => FyberCallback.RaiseAdAvailable(new Ad { AdFormat = AdFormat.REWARDED_VIDEO }));
        }
    }
}
