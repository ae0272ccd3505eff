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
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class InterstitialAd
    {
        public event EventHandler<EventArgs> OnAdClosed;
        readonly string adUnitId;
        bool loaded;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            EngineHost.Post(() => loaded = true);
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        // One load shows once; the closed event comes on the next frame.
        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            HostReport.Report("ad", "interstitial");
            EngineHost.Post(() => OnAdClosed?.Invoke(this, EventArgs.Empty));
        }
    }

    public class RewardBasedVideoAd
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
        bool loaded;

        // Loads always succeed here, so OnAdFailedToLoad is never raised.
        public void LoadAd(AdRequest request, string adUnitId)
        {
            EngineHost.Post(() => loaded = true);
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        // A video watched to the end: rewarded, then closed, both on the next frame.
        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            HostReport.Report("ad", "rewarded video");
            EngineHost.Post(() =>
            {
                OnAdRewarded?.Invoke(this, new Reward { Type = "score", Amount = 50 });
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
