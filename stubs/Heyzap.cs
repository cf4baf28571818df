// Stand-in for the Heyzap ad SDK, which is not here: an ad shows only after a fetch, by printing, and a
// reward video is always watched to the end, which the display listener is told.
using System;

public static class HeyzapAds {
    public static void ShowMediationTestSuite() {
        Console.WriteLine("[heyzap] mediation test suite opened");
    }
}

public static class HZInterstitialAd {
    static bool available;

    public static void Fetch() {
        available = true;
    }

    public static bool IsAvailable() {
        return available;
    }

    public static void Show() {
        if(available) {
            available = false;
            Console.WriteLine("[heyzap] interstitial shown");
        }
    }
}

public static class HZIncentivizedAd {
    public delegate void AdDisplayListener(string adState, string adTag);

    static bool available;
    static AdDisplayListener listener;

    public static void Fetch() {
        available = true;
    }

    public static bool IsAvailable() {
        return available;
    }

    public static void SetDisplayListener(AdDisplayListener displayListener) {
        listener = displayListener;
    }

    public static void Show() {
        if(available) {
            available = false;
            Console.WriteLine("[heyzap] reward video watched to the end");
            listener("incentivized_result_complete", null);
        }
    }
}
