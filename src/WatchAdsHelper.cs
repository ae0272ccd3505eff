using UnityEngine;
using System;
using GoogleMobileAds.Api;

public class WatchAdsHelper : MonoBehaviour {
    private AdsHelper adhelper;
    private int countFailed=0;
    // Use this for initialization
    void Start () {
        adhelper = new AdsHelper(this.HandleRewardBasedVideoFailedToLoad, this.HandleRewardBasedVideoClosed,
        this.HandleRewardBasedVideoRewarded);
   }

    // The video is one shared object: a destroyed helper (the scene left) must stop answering it.
    void OnDestroy()
    {
        RewardBasedVideoAd.Instance.OnAdFailedToLoad -= HandleRewardBasedVideoFailedToLoad;
        RewardBasedVideoAd.Instance.OnAdClosed -= HandleRewardBasedVideoClosed;
        RewardBasedVideoAd.Instance.OnAdRewarded -= HandleRewardBasedVideoRewarded;
    }

    public void showAds()
    {
        adhelper.showVideoAds();
    }

    private void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        Debug.Log("message " + args.Message);
        // A failed load is retried at most seven times in total across this component's life.
        if (countFailed < 7)
        {
            adhelper.RequestRewardBasedVideo();
            countFailed++;
        }
    }

    private void HandleRewardBasedVideoClosed(object sender, EventArgs args)
    {
        // Request the next video so one is ready for the following showAds call.
        adhelper.RequestRewardBasedVideo();
    }

    private void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        adhelper.RequestRewardBasedVideo();
        CanvasController canvasController= GetComponentInParent<CanvasController>();
        // Each reward adds 50 points whatever the ad reports; needs a
        // CanvasController on a parent.
        canvasController.updateScore(50);
    }
}
