/*
 * Plays the scene through GameManager's public handlers and PlayerLoop frames, as a player would,
 * and checks UI fields, PlayerPrefs and the lines printed to the console. PlayerPrefs, the
 * SmartIAP singleton and SoundManager.instance are static and shared, so the assembly turns test
 * parallelisation off. The Load helper first launches once, then writes the saved prefs and
 * redirects the console. It then launches again, so each test sees only the second launch's
 * output. Count finds printed text literally, TapOnTarget waits frame by frame for the target to
 * reach the arrow, and PlayTo and Miss combine these into whole turns.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads the scene that `dotnet run --project example` loads and plays it as a player would.
public class GameTests : IDisposable {
    /// <summary>
    /// Collects everything printed after Load redirects the console. Count searches it.
    /// </summary>
    StringWriter output = new StringWriter();
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own prefs file, and
    /// Dispose deletes it.
    /// </summary>
    string file = Path.GetTempFileName();

    public void Dispose() {
        File.Delete(file);
    }

    // A second launch after a first session that saved these PlayerPrefs; what the game prints from then on is kept.
    GameManager Load(params (string key, int value)[] saved) {
        // Deleting the file makes the first launch start with no saved prefs.
        File.Delete(file);
        TwistyWheelScene.Load(file);
        foreach((string key, int value) in saved) {
            // Written after the first launch, so the second launch starts with these values saved.
            PlayerPrefs.SetInt(key, value);
        }
        // Redirected just before the second launch, so output from the first launch is not
        // counted.
        Console.SetOut(output);
        return TwistyWheelScene.Load(file);
    }

    int Count(string text) {
        // Escaping makes the brackets and dots literal, so "[sound] win" matches that exact text
        // and is not read as a character class.
        return Regex.Matches(output.ToString(), Regex.Escape(text)).Count;
    }

    static void TapOnTarget(GameManager game) {
        // Advances one frame at a time until the target is within angleAccuracy degrees of the
        // arrow, and only then taps.
        while(Quaternion.Angle(game.target.rotation, game.arrowRotator.rotation) > game.angleAccuracy) {
            PlayerLoop.Frame();
        }
        game.OnTap();
    }

    // Starts a game at this level and taps on the target until this many points are left.
    static void PlayTo(GameManager game, int level, int points) {
        game.startLevel = level;
        // The first tap starts the game at startLevel. Each good tap after it lowers the points
        // shown by one.
        game.OnTap();
        while(game.currentPointsText.text != points.ToString()) {
            TapOnTarget(game);
        }
    }

    // Taps with the target far from the arrow, and waits for the game over to play out.
    static void Miss(GameManager game) {
        game.OnTap();
        // A tap made straight away does not wait for the target. The 70 frames give the game over
        // time to finish, well past the 15 frames that the tap area needs to come back.
        PlayerLoop.Frames(70);
    }

    [Fact]
    public void LaunchShowsTheHintsFirstAndThenWhatWasSaved() {
        GameManager first = TwistyWheelScene.Load(null);
        PlayerLoop.Frames(20);
        Assert.True(first.themeText.gameObject.activeSelf);
        Assert.InRange(first.themeText.color.a, 0.1f, 0.9f);
        Assert.True(first.howToPlayPanel.activeSelf);

        // The points shown equal the level saved for the current theme: level 9 shows 9 points.
        GameManager game = Load(("TotalStars", 70), ("CurrentTheme", 3), ("Theme3", 1), ("StartLevel3", 9));
        Assert.False(game.howToPlayPanel.activeSelf);
        Assert.Equal("70", game.totalStarsText.text);
        Assert.True(game.themeButtons[3].isUnlocked);
        Assert.Same(game.themes[3].wheelSprite, game.wheelImage.sprite);
        Assert.Same(game.themes[3].deathSound, SoundManager.instance.gameOver.clip);
        Assert.False(SoundManager.instance.bgMusic.isPlaying);
        Assert.Equal("Level: 9", game.levelText.text);
        Assert.Equal("9", game.currentPointsText.text);
    }

    [Fact]
    public void HowToPlayFadesInAndOut() {
        GameManager game = TwistyWheelScene.Load(null);
        CanvasGroup canvas = game.howToPlayPanel.GetComponent<CanvasGroup>();
        PlayerLoop.Frames(25);
        Assert.InRange(canvas.alpha, 0.3f, 0.7f);
        PlayerLoop.Frames(30);
        Assert.Equal(1f, canvas.alpha);

        game.HideHowToPlay();
        PlayerLoop.Frames(55);
        Assert.False(game.howToPlayPanel.activeSelf);
    }

    [Fact]
    public void GoodTapsTakePointsAndTheLastWinsTheLevel() {
        // Level 3 needs three good taps: 3 to 2, then 1, then 0, which wins and saves 4.
        GameManager game = Load(("StartLevel0", 3));
        game.OnTap();
        Assert.False(game.tapText.gameObject.activeSelf);
        Assert.NotEqual(game.arrowNormal, game.arrowPointer.color);

        TapOnTarget(game);
        Assert.Equal("2", game.currentPointsText.text);
        Assert.Equal(1f, game.direction);
        TapOnTarget(game);
        Assert.Matches("theme0 tap1(.|\n)*theme0 tap2", output.ToString());

        TapOnTarget(game);
        Assert.Equal(4, PlayerPrefs.GetInt("StartLevel0"));
        Assert.Equal(1, Count("[sound] win"));
        Assert.Equal(1, Count("[leaderboard] twistywheel_levels: reported 4"));
        Assert.Equal(1, Count("[facebook] LevelUp 4"));
        Assert.False(game.tapObject.activeSelf);
        // 150 frames let the win animation finish before the tap area returns.
        PlayerLoop.Frames(150);
        Assert.True(game.tapObject.activeSelf);
        Assert.Equal("Level: 4", game.levelText.text);
        Assert.Equal("4", game.currentPointsText.text);
    }

    [Fact]
    public void AStarShowsWithinAFewTargetsAndATapOnItAddsAStar() {
        GameManager game = Load();
        game.startLevel = 20;
        game.OnTap();
        // At level 20, the test expects a star within at most eight targets.
        for(int taps = 0; taps < 8 && !game.starImage.gameObject.activeSelf; taps++) {
            TapOnTarget(game);
        }
        Assert.True(game.starImage.gameObject.activeSelf);
        TapOnTarget(game);
        Assert.Equal(1, game.TotalStars);
        Assert.Equal(1, Count("[sound] star"));
    }

    [Fact]
    public void AMissEndsTheGameAndTheNextTapResetsTheLevel() {
        GameManager game = Load();
        game.OnTap();
        // Tapped at once, without waiting for the target, so it counts as a miss.
        game.OnTap();
        Assert.Same(game.themes[0].backgroundGameOverSprite, game.bgImage.sprite);
        Assert.Equal(1, Count("[sound] theme0 death"));
        Assert.False(game.tapObject.activeSelf);
        PlayerLoop.Frames(15);
        Assert.True(game.tapObject.activeSelf);

        game.OnTap();
        Assert.Same(game.themes[0].backgroundGameSprite, game.bgImage.sprite);
        // After a game over, the next tap goes back to level 1, which shows 1 point.
        Assert.Equal("1", game.currentPointsText.text);
        game.OnTap();
        Assert.True(game.isActive);
    }

    [Fact]
    public void ContinueNoResetsTheLevelAndYesGoesOnAfterTheVideo() {
        GameManager game = Load();
        // A miss at level 11 with 3 points left brings up the offer. Answering No restarts the
        // level at 11 points, and Yes keeps the 3 points after the video.
        PlayTo(game, 11, 3);
        Miss(game);
        Assert.True(game.continuePanel.activeSelf);
        Assert.Equal(0f, game.continuePanel.transform.localPosition.y, 2);
        game.OnContinueNo();
        Assert.False(game.continuePanel.activeSelf);
        Assert.Equal("11", game.currentPointsText.text);

        PlayTo(game, 11, 3);
        Miss(game);
        game.OnContinueYes();
        Assert.Equal(1, Count("[heyzap] reward video watched to the end"));
        Assert.False(game.continuePanel.activeSelf);
        game.OnTap();
        Assert.True(game.isActive);
        Assert.Equal("3", game.currentPointsText.text);
        Assert.Equal("Level: 11", game.levelText.text);
    }

    [Fact]
    public void ContinueIsOfferedFromLevel11WithFewPointsLeftAndTwiceFromLevel26() {
        GameManager game = Load();
        // No offer at level 10 with 1 point left, nor at level 11 with 4 left. At level 26 with 10
        // left it comes twice, and the third miss gets none.
        PlayTo(game, 10, 1);
        Miss(game);
        Assert.False(game.continuePanel.activeSelf);
        game.OnTap();
        PlayTo(game, 11, 4);
        Miss(game);
        Assert.False(game.continuePanel.activeSelf);
        game.OnTap();

        PlayTo(game, 26, 10);
        for(int offer = 0; offer < 2; offer++) {
            Miss(game);
            Assert.True(game.continuePanel.activeSelf);
            game.OnContinueYes();
            game.OnTap();
        }
        Miss(game);
        Assert.False(game.continuePanel.activeSelf);
    }

    [Fact]
    public void ALevelPlaysAtTheSpeedOfItsRange() {
        GameManager game = Load();
        (int level, float speed)[] ranges = { (1, game.rotateSpeed), (2, game.rotateSpeed2), (3, game.rotateSpeed3), (4, game.rotateSpeed4),
            (5, game.rotateSpeed5), (16, game.rotateSpeed6), (31, game.rotateSpeed7), (51, game.rotateSpeed8), (76, game.maxRotateSpeed) };
        foreach((int level, float speed) in ranges) {
            game.startLevel = level;
            game.StartGame();
            Quaternion before = game.wheel.rotation;
            PlayerLoop.Frame();
            // Quaternion.Angle returns degrees, so one frame's turn must equal the speed to three
            // decimal places.
            Assert.Equal(speed, Quaternion.Angle(before, game.wheel.rotation), 3);
            game.StopGame();
        }
    }

    [Fact]
    public void WatchingAVideoGivesTwentyStars() {
        // 5 saved stars plus 20 from the video shows 25.
        GameManager game = Load(("TotalStars", 5));
        game.OnWatchVideo();
        Assert.Equal("25", game.totalStarsText.text);
        Assert.Equal(1, Count("[sound] reward"));
    }

    [Fact]
    public void ThemesAreBoughtWithStarsAndSwitched() {
        GameManager game = Load(("TotalStars", 120), ("StartLevel0", 4));
        game.OnThemes();
        Assert.False(game.themeText.gameObject.activeSelf);
        Assert.True(game.themesPanel.activeSelf);
        Assert.Equal("Level: 4", game.themeButtons[0].themeLevel.text);
        Assert.Equal("50", game.themeButtons[1].themeCost.text);
        Assert.True(game.themeButtons[0].highlightObject.activeSelf);

        // Theme 2 costs 100 of the 120 stars, leaving 20.
        game.OnThemeButtonClick(2);
        Assert.Equal(20, game.TotalStars);
        Assert.Equal(2, game.CurrentTheme);
        Assert.True(PlayerPrefs.HasKey("Theme2"));
        Assert.Same(game.themes[2].wheelSprite, game.wheelImage.sprite);

        // Theme 1 costs 50, more than the 20 stars left, so a message shows and theme 2 stays
        // current.
        game.OnThemeButtonClick(1);
        Assert.True(game.messagePanel.activeSelf);
        Assert.Equal(2, game.CurrentTheme);

        // Theme 0 is already unlocked, so switching back costs nothing, and the level text shows
        // theme 0's saved level 4.
        game.OnThemeButtonClick(0);
        game.OnThemesClose();
        Assert.False(game.themesPanel.activeSelf);
        Assert.Equal("Level: 4", game.levelText.text);
    }

    [Fact]
    public void SettingsStepThroughTheLevelsReachedWrappingAtBothEnds() {
        GameManager game = Load(("StartLevel0", 3));
        game.OnSettings();
        Assert.Equal("Level: 3", game.settingsLevel.text);
        // Levels reached are 1 to 3. Right from 3 wraps to 1, Left from 1 wraps to 3, and a second
        // Left stops at 2, which closing applies.
        game.OnRight();
        Assert.Equal("Level: 1", game.settingsLevel.text);
        game.OnLeft();
        Assert.Equal("Level: 3", game.settingsLevel.text);
        game.OnLeft();
        game.OnSettingsClose();
        Assert.Equal("Level: 2", game.levelText.text);
        Assert.Equal("2", game.currentPointsText.text);
    }

    [Fact]
    public void ReachingLevel16OpensTheRatePanel() {
        GameManager game = Load(("StartLevel0", 15));
        // Winning level 15 reaches level 16, and the rate panel shows once the win animation has
        // played out.
        PlayTo(game, 15, 0);
        PlayerLoop.Frames(150);
        Assert.True(game.ratePanel.activeSelf);
        Assert.True(game.buttonRate.activeSelf);
        Assert.True(game.buttonTwitter.activeSelf);

        game.OnRateNow();
        Assert.False(game.ratePanel.activeSelf);
        Assert.True(PlayerPrefs.HasKey("Rated"));
        Assert.Equal(1, Count("[open] market://details?id=com.belvotec.twistywheel"));

        // Reopened by hand even after rating, to check that Later closes it too.
        game.ShowRate();
        game.OnRateLater();
        Assert.False(game.ratePanel.activeSelf);
    }

    [Fact]
    public void TwitterOpensATweetWithTheLevelReached() {
        GameManager game = Load(("StartLevel0", 9));
        game.OnTwitter();
        // The tweet shows up only after these frames, and it carries the level saved for theme 0.
        PlayerLoop.Frames(60);
        Assert.Equal(1, Count("[open] http://twitter.com/intent/tweet?text=I+just+made+it+to+level+9+in+Twisty+Wheel"));
    }

    [Fact]
    public void FacebookLikeOpensThePage() {
        GameManager game = Load();
        game.OnFacebookLike();
        Assert.Equal(1, Count("[open] http://www.facebook.com/belvotec/"));
        game.OnFacebook();
        Assert.Equal(1, Count("[sound] button"));
    }

    [Fact]
    public void TheLeaderboardShowsTheBestLevelReported() {
        GameManager game = Load();
        PlayTo(game, 1, 0);
        game.OnLeaderboards();
        Match best = Regex.Match(output.ToString(), @"\[leaderboard\] twistywheel_levels: best (\d+)");
        // After winning level 1, the best level reported must be at least 2.
        Assert.True(int.Parse(best.Groups[1].Value) >= 2);
    }

    [Fact]
    public void RemovingAdsNeedsAPaidPurchaseAndIsRestored() {
        GameManager game = Load();
        game.OnRemoveAds();
        Assert.False(PlayerPrefs.HasKey(MasterCenter.SKU_NOADS));
        // SetPaid acts on the shared SmartIAP singleton, so finally turns payment off again even
        // if an assertion fails.
        try {
            SmartIAP.Instance().SetPaid(true);
            game.OnRemoveAds();
            Assert.True(PlayerPrefs.HasKey(MasterCenter.SKU_NOADS));
            // Once the no-ads purchase is saved, this call shows no interstitial.
            MasterCenter.instance.ShowHeyzapAd();
            Assert.Equal(0, Count("[heyzap] interstitial shown"));

            // Load deletes the prefs file, so here the key can only come back through the restore,
            // which replays the purchase the singleton kept.
            game = Load();
            game.OnRestore();
            Assert.True(PlayerPrefs.HasKey(MasterCenter.SKU_NOADS));
        }
        finally {
            SmartIAP.Instance().SetPaid(false);
        }
    }

    [Fact]
    public void EveryFifthLossShowsAnInterstitial() {
        GameManager game = Load();
        // Each loss takes a tap to start, a miss, and a tap to reset. After five losses, exactly
        // one interstitial is expected.
        for(int loss = 0; loss < 5; loss++) {
            game.OnTap();
            Miss(game);
            game.OnTap();
        }
        Assert.Equal(1, Count("[heyzap] interstitial shown"));
    }

    [Fact]
    public void AWinShowsAnInterstitialOnTheLevelsNamed() {
        GameManager game = Load();
        (int level, int theme, int shown)[] wins = { (41, 0, 1), (22, 0, 1), (23, 0, 0), (12, 0, 0), (11, 0, 1), (15, 0, 1), (19, 0, 1), (6, 0, 0), (6, 1, 1) };
        foreach((int level, int theme, int shown) in wins) {
            game.CurrentTheme = theme;
            game.startLevel = level;
            // Fetching before each win makes an ad available, so a missing show is down to the
            // level rule, not to availability.
            MasterCenter.instance.FetchHeyzapAd();
            int before = Count("[heyzap] interstitial shown");
            // Runs the win coroutine by name, without playing the level.
            game.StartCoroutine("WinAnimLock");
            PlayerLoop.Frames(150);
            Assert.Equal(before + shown, Count("[heyzap] interstitial shown"));
        }
    }

    [Fact]
    public void TheAdTestSuiteOpens() {
        GameManager game = Load();
        game.OnHeyZapTestSuit();
        Assert.Equal(1, Count("[heyzap] mediation test suite opened"));
    }

    [Fact]
    public void TapdaqShowsOneInterstitialWhenItHasSome() {
        Load();
        // Load's own launch also raises this announcement after the console is redirected, yet
        // exactly one show is expected in all.
        Tapdaq.AnnounceInterstitials("portrait");
        Assert.Equal(1, Count("[tapdaq] interstitial shown"));
    }
}
