/*
 * Links the game to ads, purchases and the leaderboard. Awake makes this the shared instance,
 * calls FB.Init and subscribes to purchase and reward-video events, and Start fetches an
 * interstitial and a reward video. A SKU_NOADS purchase stores a pref whose mere presence blocks
 * ShowHeyzapAd, and only a completed reward video calls GameManager.instance.VideoSuccess.
 */
using UnityEngine;
using System.Collections;

public class MasterCenter : MonoBehaviour {
    public static MasterCenter instance = null;

    public const string SKU_NOADS = "com.belvotec.twistywheel.noads";
    const string LEADERBOARD_LEVELS = "twistywheel_levels";

    void Awake() {
        instance = this;

        FB.Init();
        SmartIAP.Instance().OnPurchased += OnPurchased;
        HZIncentivizedAd.SetDisplayListener(OnRewardVideo);
    }

    void Start() {
        FetchHeyzapAd();
        FetchHZRewardVideo();
    }

    void OnPurchased(string sku) {
        if(sku == SKU_NOADS) {
            PlayerPrefs.SetInt(SKU_NOADS, 1);
        }
    }

    void OnRewardVideo(string adState, string adTag) {
        if(adState == "incentivized_result_complete") {
            GameManager.instance.VideoSuccess();
        }
    }

    public void FetchHeyzapAd() {
        HZInterstitialAd.Fetch();
    }

    public void FetchHZRewardVideo() {
        HZIncentivizedAd.Fetch();
    }

    public void ShowHeyzapAd() {
        if(!PlayerPrefs.HasKey(SKU_NOADS) && HZInterstitialAd.IsAvailable()) {
            HZInterstitialAd.Show();
        }
    }

    public void ShowHZRewardVideo() {
        if(HZIncentivizedAd.IsAvailable()) {
            HZIncentivizedAd.Show();
        }
        // Fetched after every call, shown or not, so the next video is requested straight away.
        FetchHZRewardVideo();
    }

    public void ShowHeyZapTestSuite() {
        HeyzapAds.ShowMediationTestSuite();
    }

    public void Publish(int level) {
        Social.ReportScore(level, LEADERBOARD_LEVELS, success => { });
    }

    public void ShowLeaderboard() {
        Social.ShowLeaderboardUI();
    }
}
