using UnityEngine;
using GoogleMobileAds.Api;
using System;


public class AdsHelper
{
    private bool rewardBasedEventHandlersSet = false;
    private InterstitialAd interstitial;
    private RewardBasedVideoAd rewardBasedVideo;
    private string rewardedVideoId = "YOUR_REWARDED_VIDEO_AD_UNIT_ID";

    public AdsHelper() {
        if (!GameStats.isRemoveAds())
        {
            RequestInterstitial();
        }
    }
    public AdsHelper(EventHandler<AdFailedToLoadEventArgs> HandleRewardBasedVideoFailedToLoad, EventHandler<EventArgs> HandleRewardBasedVideoClosed, EventHandler<Reward> HandleRewardBasedVideoRewarded) {
        RequestRewardBasedVideo();
        registerVideoAdsEventHandler(HandleRewardBasedVideoFailedToLoad, HandleRewardBasedVideoClosed, HandleRewardBasedVideoRewarded);
    }

    public void RequestRewardBasedVideo()
    {
        string adUnitId = rewardedVideoId;

        // Get singleton reward based video ad reference.
        this.rewardBasedVideo = RewardBasedVideoAd.Instance;

        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().
        // Load the rewarded video ad with the request.
        Build();
        rewardBasedVideo.LoadAd(request, adUnitId);
    }

    public void showVideoAds() {
        if (rewardBasedVideo.IsLoaded())
        {
            rewardBasedVideo.Show();
        }
    }

    public void registerVideoAdsEventHandler(EventHandler<AdFailedToLoadEventArgs> HandleRewardBasedVideoFailedToLoad, EventHandler<EventArgs> HandleRewardBasedVideoClosed, EventHandler<Reward> HandleRewardBasedVideoRewarded)
    {
        if (!rewardBasedEventHandlersSet)
        {
            rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
            rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
            rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
            rewardBasedEventHandlersSet = true;
        }
    }

    public void RequestInterstitial()
    {
#if UNITY_ANDROID
        string adUnitId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
#elif UNITY_IPHONE
        string adUnitId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
#else
        string adUnitId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
#endif

        // Initialize an InterstitialAd.
        this.interstitial = new InterstitialAd(adUnitId);
        // Load the interstitial with an empty ad request.
        interstitial.OnAdClosed += HandleInterstitialClosed;
        interstitial.LoadAd(createAdRequrest());
    }


    private void RequestBanner()
    {
#if UNITY_ANDROID
        string adUnitId = "INSERT_ANDROID_BANNER_AD_UNIT_ID_HERE";
#elif UNITY_IPHONE
        string adUnitId = "INSERT_IOS_BANNER_AD_UNIT_ID_HERE";
#else
        string adUnitId = "unexpected_platform";
#endif

        // Create a 320x50 banner at the top of the screen.
        BannerView bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Top);
        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();
        // Load the banner with the request.
        bannerView.LoadAd(request);
    }

    // Actions upon closing the advertisement that covered the screen
    public void HandleInterstitialClosed(System.Object sender, EventArgs args)
    {
        interstitial.LoadAd(createAdRequrest());
    }

    private AdRequest createAdRequrest()
    {
       return new AdRequest.Builder().Build();
    }

    public void showAds()
    {
        if (interstitial != null && interstitial.IsLoaded()) {
            interstitial.Show();
        } 
    }


 
}
