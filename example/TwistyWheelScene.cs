// The scene that Unity would load from the game's scene file, built here in code: the objects, and the fields
// that the scene sets on SoundManager, MasterCenter and GameManager, with blank placeholder sprites and clips.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds in code the object graph the game reads: a SoundManager with seven AudioSources, a
/// MasterCenter, and a GameManager whose fields point at GameObjects under a Canvas transform, plus
/// six themes with one button each. Load runs in a fixed order. It chooses the prefs file, calls
/// PlayerLoop.LoadScene, creates and wires every object, sets the rotation speeds, and only then
/// calls PlayerLoop.Start and raises the Tapdaq announcement. As a result, every field is set
/// before the scene starts. The small static helpers create, parent and activate each object, and
/// add its Image, Text or AudioSource.
/// </summary>
public static class TwistyWheelScene {
    /// <summary>
    /// Seven stripe colours. Theme i takes five consecutive entries from index i, wrapping modulo
    /// 7, so theme 5 uses entries 5, 6, 0, 1 and 2.
    /// </summary>
    static Color[] palette = {
        new Color(0.91f, 0.30f, 0.24f), new Color(0.95f, 0.61f, 0.07f), new Color(0.95f, 0.85f, 0.20f), new Color(0.18f, 0.80f, 0.44f),
        new Color(0.20f, 0.60f, 0.86f), new Color(0.61f, 0.35f, 0.71f), new Color(0.10f, 0.74f, 0.61f)
    };

    // Loads the scene, with PlayerPrefs kept in prefsFile (null: in memory only), and starts it as Unity does.
    public static GameManager Load(string prefsFile) {
        // Chosen first, before any component exists, so the whole load works against this file, or
        // against memory when it is null.
        PlayerPrefs.UseFile(prefsFile);
        PlayerLoop.LoadScene();

        SoundManager sound = new GameObject("SoundManager").AddComponent<SoundManager>();
        // These three sources get no clip here. The launch test expects gameOver.clip to be the
        // current theme's deathSound afterwards.
        sound.bgMusic = Source(sound, null);
        sound.gameOver = Source(sound, null);
        sound.good = Source(sound, null);
        // Each named clip becomes a console line that the tests count, such as "[sound] star".
        sound.star = Source(sound, "star");
        sound.win = Source(sound, "win");
        sound.button = Source(sound, "button");
        sound.reward = Source(sound, "reward");

        new GameObject("MasterCenter").AddComponent<MasterCenter>();

        GameManager game = new GameObject("GameManager").AddComponent<GameManager>();
        Transform canvas = new GameObject("Canvas").transform;
        game.bgImage = Make("Background", canvas, true).AddComponent<Image>();
        game.buttonSettings = Button("Settings", canvas, true);
        game.buttonLeaderboard = Button("Leaderboard", canvas, true);
        game.buttonThemes = Button("Themes", canvas, true);
        game.buttonRate = Button("Rate", canvas, false);
        game.buttonTwitter = Button("Twitter", canvas, false);
        game.themeText = Label("ThemeText", canvas, "Try the themes!");
        // Starts hidden. On a fresh launch, the first test expects it active and partly faded
        // after 20 frames.
        game.themeText.gameObject.SetActive(false);
        game.tapText = Label("TapText", canvas, "Tap to play");
        game.levelText = Label("LevelText", canvas, "");
        game.currentPointsText = Label("PointsText", canvas, "");
        game.settingsLevel = Label("SettingsLevel", canvas, "");
        game.totalStarsText = Label("TotalStars", canvas, "");

        game.ratePanel = Make("RatePanel", canvas, false);
        game.continuePanel = Make("ContinuePanel", canvas, false);
        // Starts 250 units below centre; the continue test expects y to be 0 once the panel is
        // offered.
        game.continuePanel.transform.localPosition = new Vector3(0, -250, 0);
        GameObject continueContent = Make("Content", game.continuePanel.transform, true);
        continueContent.AddComponent<Image>();
        continueContent.AddComponent<Text>().text = "Continue?";
        game.messagePanel = Make("MessagePanel", canvas, false);
        game.howToPlayPanel = Make("HowToPlayPanel", canvas, false);
        // Its alpha is what the how-to-play test reads while the panel fades in and out.
        game.howToPlayPanel.AddComponent<CanvasGroup>();

        game.themesPanel = Make("ThemesPanel", canvas, false);
        game.totalStarsThemes = Label("TotalStarsThemes", game.themesPanel.transform, "");
        // Both arrays have six entries, and index i of themeButtons describes themes[i].
        game.themeButtons = new ThemeButton[6];
        game.themes = new Theme[6];
        for(int i = 0; i < 6; i++) {
            Transform button = Make("Theme" + i, game.themesPanel.transform, true).transform;
            GameObject unlockObject = Make("Lock", button, true);
            // Cost is 50 per index, so theme 0 costs 0 and is the only one unlocked, and theme 2
            // costs 100. With 120 stars, buying theme 2 leaves 20.
            game.themeButtons[i] = new ThemeButton {
                name = "Theme" + i, cost = 50 * i, isUnlocked = i == 0, unlockObject = unlockObject,
                highlightObject = Make("Highlight", button, false), themeLevel = Label("Level", button, ""), themeCost = Label("Cost", unlockObject.transform, "")
            };
            // Theme 2 alone has dark level text, odd themes are overlays, and theme 3 alone has no
            // music, so with theme 3 saved its bgMusic source stays silent.
            game.themes[i] = new Theme {
                levelTextColor = i == 2 ? new Color(0.2f, 0.2f, 0.2f) : Color.white, isOverlay = i % 2 == 1,
                settingsSprite = Blank(i, "settings"), leaderboardSprite = Blank(i, "leaderboard"), themesSprite = Blank(i, "themes"),
                rateSprite = Blank(i, "rate"), wheelSprite = Blank(i, "wheel"), backgroundGameSprite = Blank(i, "background"), backgroundGameOverSprite = Blank(i, "game over"),
                stripe1 = palette[i % 7], stripe2 = palette[(i + 1) % 7], stripe3 = palette[(i + 2) % 7], stripe4 = palette[(i + 3) % 7], stripe5 = palette[(i + 4) % 7],
                bgMusic = i == 3 ? null : new AudioClip { name = "theme" + i + " music" }, deathSound = new AudioClip { name = "theme" + i + " death" },
                tapSounds = new AudioClip[] { new AudioClip { name = "theme" + i + " tap1" } }
            };
        }
        // Replaces theme 0's single tap sound with three, which lets a test check that the taps
        // play tap1 and then tap2.
        game.themes[0].tapSounds = new AudioClip[] { new AudioClip { name = "theme0 tap1" }, new AudioClip { name = "theme0 tap2" }, new AudioClip { name = "theme0 tap3" } };

        game.wheelParent = Make("WheelParent", canvas, true).GetComponent<RectTransform>();
        game.wheelImage = Make("Wheel", game.wheelParent, true).AddComponent<Image>();
        game.wheel = game.wheelImage.GetComponent<RectTransform>();
        // The target is a child of the wheel, so it turns with it. The tests wait until its
        // rotation matches the arrowRotator's within angleAccuracy.
        game.target = Make("Target", game.wheel, true).GetComponent<RectTransform>();
        game.targetHL = Make("TargetHighlight", game.target, false).GetComponent<RectTransform>();
        game.targetHL.gameObject.AddComponent<Image>();
        game.starImage = Make("Star", game.target, false).AddComponent<Image>();
        game.startWhite = new Sprite { name = "star white" };
        game.startGrey = new Sprite { name = "star grey" };
        game.arrowRotator = Make("ArrowRotator", canvas, true).GetComponent<RectTransform>();
        game.arrow = Make("Arrow", game.arrowRotator, true).GetComponent<RectTransform>();
        // Sets the arrow 470 units above the rotator's centre, so turning the rotator swings it
        // around the wheel.
        game.arrow.localPosition = Vector3.up * 470;
        game.arrowPointer = Make("ArrowPointer", game.arrow, true).AddComponent<Image>();
        game.arrowNormal = Color.white;
        game.tapObject = Make("TapArea", canvas, true);

        // Speeds rise with the level ranges. The speed test expects the wheel to turn this many
        // degrees per frame at levels 1, 2, 3, 4 and 5, and at 16, 31, 51 and 76.
        game.rotateSpeed = 1.5f;
        game.rotateSpeed2 = 1.8f;
        game.rotateSpeed3 = 2.1f;
        game.rotateSpeed4 = 2.4f;
        game.rotateSpeed5 = 2.7f;
        game.rotateSpeed6 = 3f;
        game.rotateSpeed7 = 3.4f;
        game.rotateSpeed8 = 3.8f;
        game.maxRotateSpeed = 4.2f;

        PlayerLoop.Start();
        // Raised last, after the scene has started.
        Tapdaq.AnnounceInterstitials("portrait");
        return game;
    }

    /// <summary>
    /// Each object is parented before its active flag is set. Objects passed false start hidden.
    /// </summary>
    static GameObject Make(string name, Transform parent, bool active) {
        GameObject gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent);
        gameObject.SetActive(active);
        return gameObject;
    }

    /// <summary>
    /// An Image is all a button gets here.
    /// </summary>
    static GameObject Button(string name, Transform parent, bool active) {
        GameObject button = Make(name, parent, active);
        button.AddComponent<Image>();
        return button;
    }

    static Text Label(string name, Transform parent, string text) {
        Text label = Make(name, parent, true).AddComponent<Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// The name encodes theme and role, for example "theme3 wheel", so sprites from different
    /// themes can be told apart.
    /// </summary>
    static Sprite Blank(int theme, string name) {
        return new Sprite { name = "theme" + theme + " " + name };
    }

    /// <summary>
    /// Every call adds one more AudioSource to the SoundManager's own GameObject. A null clip
    /// leaves the source without one.
    /// </summary>
    static AudioSource Source(SoundManager sound, string clip) {
        AudioSource source = sound.gameObject.AddComponent<AudioSource>();
        if(clip != null) {
            source.clip = new AudioClip { name = clip };
        }
        return source;
    }
}
