// Stand-in for the Tapdaq ad SDK, which is not here: the ad network's announcement is raised by
// AnnounceInterstitials, and an interstitial is shown by printing.
using System;

public static class Tapdaq {
    public static event Action<string> hasInterstitialsAvailableForOrientation;

    public static void AnnounceInterstitials(string orientation) {
        if(hasInterstitialsAvailableForOrientation != null) {
            hasInterstitialsAvailableForOrientation(orientation);
        }
    }

    public static void ShowInterstitial() {
        Console.WriteLine("[tapdaq] interstitial shown");
    }
}
