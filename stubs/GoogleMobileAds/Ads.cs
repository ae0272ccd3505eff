// Stand-in for the Google Mobile Ads Unity plug-in (GoogleMobileAds.Api): a plain stand-in written for
// this project, not the plug-in's code. No ad network here: every load succeeds one frame later on the
// frame loop; Show reports the ad to the host, then raises the ad's events on the frame loop.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize(320, 50);
        public int width, height;

        public AdSize(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public enum AdPosition { Top }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
    }

    /// <summary>What both ad kinds share: a load that succeeds one frame later, used up by one show.</summary>
    public abstract class LoadedAd
    {
        bool loaded;

        protected void Load()
        {
            EngineHost.Post(() => loaded = true);
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        /// <summary>Uses the load up and reports the ad; false when nothing was loaded.</summary>
        protected bool Shown(string kind)
        {
            if (!loaded) return false;
            loaded = false;
            HostReport.Report("ad", kind);
            return true;
        }
    }

    public class InterstitialAd : LoadedAd
    {
        public event EventHandler<EventArgs> OnAdClosed;
        readonly string adUnitId;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            Load();
        }

        // The closed event comes on the next frame.
        public void Show()
        {
            if (Shown("interstitial")) EngineHost.Post(() => OnAdClosed?.Invoke(this, EventArgs.Empty));
        }
    }

    public class RewardBasedVideoAd : LoadedAd
    {
        static RewardBasedVideoAd instance;
        public static RewardBasedVideoAd Instance
        {
            get { return instance ?? (instance = new RewardBasedVideoAd()); }
        }

        /// <summary>Host/tests: forget the singleton, its loaded video and its subscribers.</summary>
        public static void Reset()
        {
            instance = null;
        }

#pragma warning disable CS0067 // never raised: loads always succeed here
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
#pragma warning restore CS0067
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<Reward> OnAdRewarded;

        // Loads always succeed here, so OnAdFailedToLoad is never raised.
        public void LoadAd(AdRequest request, string adUnitId)
        {
            Load();
        }

        // A video watched to the end: rewarded, then closed, both on the next frame.
        public void Show()
        {
            if (!Shown("rewarded video")) return;
            EngineHost.Post(() =>
            {
                OnAdRewarded?.Invoke(this, new Reward());
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }
    }

    public class BannerView
    {
        readonly AdPosition position;

        public BannerView(string adUnitId, AdSize size, AdPosition position)
        {
            this.position = position;
        }

        // A banner shows itself once loaded.
        public void LoadAd(AdRequest request)
        {
            EngineHost.Post(() => HostReport.Report("ad", "banner (" + position + ")"));
        }
    }
}
