/*
 * Runs a one-button wheel game in which the wheel spins under a fixed arrow and each tap must land
 * while a rotating target lines up with it, all while persisting progress, stars and the chosen
 * theme in PlayerPrefs. A tap goes through OnTap, which picks one of four paths from shared flags:
 * resume after a rewarded video, return to the ready state after a loss, judge a hit or miss, or
 * start a run. A hit counts down currentPoints and moves the target with SetTarget; reaching zero
 * saves the next level and plays WinAnimLock, while a miss goes through GameOver and ShakeWheel,
 * which may offer a continue. Coroutines are started and stopped by string name so that
 * StopCoroutine with the same name can cancel them. Theme menus, a settings level picker, rate and
 * share prompts, in-app purchase buttons and ad calls hang off the same state.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class GameManager : MonoBehaviour {
    /// <summary>
    /// Singleton reference, set in Awake; other scripts reach the running manager through it.
    /// </summary>
    public static GameManager instance = null;

    /// <summary>
    /// Backing field only; the property getter reloads it from PlayerPrefs on every read, and a
    /// missing key reads as 0.
    /// </summary>
    int totalStars;
    /// <summary>
    /// The setter saves the count and writes it to both star labels, so those two Text references
    /// must be assigned before the first write, which happens in Awake.
    /// </summary>
    public int TotalStars {
        get {
            totalStars = PlayerPrefs.GetInt("TotalStars");
            return totalStars;
        }
        set {
            totalStars = value;
            PlayerPrefs.SetInt("TotalStars", totalStars);
            totalStarsText.text = totalStars.ToString();
            totalStarsThemes.text = totalStars.ToString();
        }
    }

    /// <summary>
    /// Refreshed from PlayerPrefs on each CurrentTheme read, so code that reads this field directly
    /// sees the value from the last property access.
    /// </summary>
    int currentTheme;
    /// <summary>
    /// Theme index used for every themes[] and themeButtons[] lookup and as the suffix of the
    /// per-theme "StartLevel" key; the setter also logs an analytics event when the FB SDK is
    /// initialized.
    /// </summary>
    public int CurrentTheme {
        get {
            currentTheme = PlayerPrefs.GetInt("CurrentTheme");

            return currentTheme;
        }
        set {
            currentTheme = value;
            PlayerPrefs.SetInt("CurrentTheme", currentTheme);
            if(FB.IsInitialized) {
                Dictionary<string, object> selectedTheme = new Dictionary<string, object>();
                selectedTheme["Theme"] = value;
                FB.AppEvents.LogEvent("PlayTheme", value, selectedTheme);
            }

        }
    }
    public GameObject buttonSettings;
    public GameObject buttonLeaderboard;
    public GameObject buttonThemes;
    public Text themeText;
    public GameObject buttonRate;
    public GameObject buttonTwitter;

    public Text tapText;

    public Text levelText;
    public Text currentPointsText;
    public Text settingsLevel;

    public GameObject ratePanel;
    public GameObject continuePanel;
    public GameObject themesPanel;
    /// <summary>
    /// Indexed in step with themes: position i here is treated as theme i by SetHighlight,
    /// SetThemeButtons and OnThemeButtonClick.
    /// </summary>
    public ThemeButton[] themeButtons;

    public Text totalStarsText;
    public Text totalStarsThemes;

    public GameObject messagePanel;
    public GameObject howToPlayPanel;

    public RectTransform wheelParent;
    public RectTransform wheel;
    public Image wheelImage;

    public Image bgImage;

    /// <summary>
    /// Base of the tweet-compose link that TwitterShare builds.
    /// </summary>
    private const string TWITTER_ADDRESS = "http://twitter.com/intent/tweet";
    private const string TWEET_LANGUAGE = "en";

    /// <summary>
    /// Value of starCount at which the next star appears; picked at random ahead of the current
    /// count.
    /// </summary>
    int generateNextStar;
    /// <summary>
    /// Number of targets placed by SetTarget in this run, compared with generateNextStar to show
    /// and award stars.
    /// </summary>
    int starCount;
    public Image starImage;
    public Sprite startWhite, startGrey;

    /// <summary>
    /// The five stripe colors of the active theme, copied in SetTheme; SetTarget walks the pointer
    /// color through them in a five-step cycle.
    /// </summary>
    Color stripeColor1, stripeColor2, stripeColor3, stripeColor4, stripeColor5;

    Sprite gameSprite, gameOverSprite;
    bool useGameOverOverlay;

    Color gamePlayColor;
    Color gameOverColor;

    /// <summary>
    /// Index into the theme's tapSounds for the next hit sound; it bounces between the two ends of
    /// the array, steered by isTapIncrement.
    /// </summary>
    int currentTapSound = 0;
    bool isTapIncrement = true;

    public Color arrowNormal;
    public RectTransform target;
    public RectTransform targetHL;
    RectTransform targetAngles;
    public RectTransform arrowRotator;

    public RectTransform arrow;

    public Image arrowPointer;

    public GameObject tapObject;
    public bool isActive;

    /// <summary>
    /// Per-level speed tiers in degrees per frame, chosen in StartGame: rotateSpeed through
    /// rotateSpeed4 for levels 1 to 4, then 5 for 5–15, 6 for 16–30, 7 for 31–50, 8 for 51–75, and
    /// maxRotateSpeed from 76 up.
    /// </summary>
    public float rotateSpeed = 1f;
    public float rotateSpeed2 = 1f;
    public float rotateSpeed3 = 1f;
    public float rotateSpeed4 = 1f;
    public float rotateSpeed5 = 1f;
    public float rotateSpeed6 = 1f;
    public float rotateSpeed7 = 1f;
    public float rotateSpeed8 = 1f;
    public float maxRotateSpeed = 2f;
    public float rotateSpeedIncrease = 0.01f;
    /// <summary>
    /// Speed that RotateArrow actually applies, capped at maxRotateSpeed.
    /// </summary>
    float finalSpeed;

    /// <summary>
    /// Either 1 or -1; sets the spin sense in RotateArrow and the side the next target goes to, and
    /// OnTap flips it after every judged tap.
    /// </summary>
    public float direction = 1f;
    /// <summary>
    /// Largest angle in degrees between target and arrowRotator that still counts as a hit.
    /// </summary>
    public float angleAccuracy = 7f;

    /// <summary>
    /// Hits still needed to clear the level; starts equal to startLevel, so level n takes n hits.
    /// </summary>
    int currentPoints;

    bool levelWin;
    bool showRate;

    public int startLevel = 1;

    bool beatNewLevel;

    /// <summary>
    /// True when the previous SetTarget step was 5, so a second 5 in a row is rerolled.
    /// </summary>
    bool isColorRepeated = false;
    /// <summary>
    /// Tells VideoSuccess whether the rewarded video was for a continue (true) or for 20 bonus
    /// stars (false).
    /// </summary>
    bool isRewardVideoContinue = true;

    bool gameOver = false;
    /// <summary>
    /// Last target step (2–5); a step of 2 is never followed by another 2.
    /// </summary>
    int lastTarget;
    /// <summary>
    /// Static counters keep their values across scene reloads within one app session; gamesPlayed
    /// gates the rate prompt and gameLost spaces out ads after losses.
    /// </summary>
    static int gamesPlayed;
    static int gameLost;
    /// <summary>
    /// Continue flags, reset in StartGame: secondChanceUsed marks the first of two allowed
    /// continues and isContinued blocks further offers, while isContinueEnabled makes the next tap
    /// resume the run.
    /// </summary>
    public static bool isContinued;
    public static bool secondChanceUsed;
    public static bool isContinueEnabled;

    bool interstitialShown;

    public Theme[] themes;

    byte[] imgBytes;
    uint imgLength;

    /// <summary>
    /// The self-assignments read each value from PlayerPrefs and pass it back through its setter,
    /// which fills the star labels and logs the theme, before theme unlocks and visuals are
    /// applied; the blinking theme hint runs until the themes menu is first opened.
    /// </summary>
    void Awake() {
        instance = this;

        TotalStars = TotalStars;
        CurrentTheme = CurrentTheme;

        CheckThemeUnlock();

        SetTheme();

        if(!PlayerPrefs.HasKey("ThemeChanged")) {
            themeText.gameObject.SetActive(true);
            StartCoroutine("BlinkThemeText");
        }
    }

    /// <summary>
    /// Copies the active theme's sprites, colors and sounds onto the UI and SoundManager; it needs
    /// SoundManager.instance already assigned when called from Awake, and tapSounds needs at least
    /// one clip, because index 0 is read.
    /// </summary>
    public void SetTheme() {
        levelText.color = themes[CurrentTheme].levelTextColor;
        tapText.color = themes[CurrentTheme].levelTextColor;
        totalStarsText.color = themes[CurrentTheme].levelTextColor;

        buttonSettings.GetComponent<Image>().sprite = themes[CurrentTheme].settingsSprite;
        buttonLeaderboard.GetComponent<Image>().sprite = themes[CurrentTheme].leaderboardSprite;
        buttonThemes.GetComponent<Image>().sprite = themes[CurrentTheme].themesSprite;
        buttonRate.GetComponent<Image>().sprite = themes[CurrentTheme].rateSprite;

        wheelImage.sprite = themes[CurrentTheme].wheelSprite;
        gameSprite = themes[CurrentTheme].backgroundGameSprite;
        gameOverSprite = themes[CurrentTheme].backgroundGameOverSprite;
        useGameOverOverlay = themes[CurrentTheme].isOverlay;

        bgImage.sprite = themes[CurrentTheme].backgroundGameSprite;
        bgImage.color = new Color32(255, 255, 255, 255);

        stripeColor1 = themes[CurrentTheme].stripe1;
        stripeColor2 = themes[CurrentTheme].stripe2;
        stripeColor3 = themes[CurrentTheme].stripe3;
        stripeColor4 = themes[CurrentTheme].stripe4;
        stripeColor5 = themes[CurrentTheme].stripe5;

        if(themes[CurrentTheme].bgMusic != null) {
            SoundManager.instance.bgMusic.clip = themes[CurrentTheme].bgMusic;
            SoundManager.instance.PlayBgMusic();
        }
        else {
            SoundManager.instance.StopBgMusic();
        }

        SoundManager.instance.gameOver.clip = themes[CurrentTheme].deathSound;

        SoundManager.instance.good.clip = themes[CurrentTheme].tapSounds[0];
    }

    /// <summary>
    /// Subscribes to the ad SDK's interstitial-availability event; the handler shows at most one
    /// interstitial per manager instance, because interstitialShown is never cleared.
    /// </summary>
    void OnEnable() {
        Tapdaq.hasInterstitialsAvailableForOrientation += OnInterstitialsAvailable;
    }

    // Use this for initialization
    void Start() {
        // Loads the saved level for the current theme; the tutorial is shown on first launch only,
        // because the flag is saved before it opens.
        SetCurrentLevel();

        if(!PlayerPrefs.HasKey("TutorialShown")) {
            PlayerPrefs.SetInt("TutorialShown", 1);
            ShowHowToPlay();
        }
    }

    /// <summary>
    /// Uses the stored best level of the current theme as the start level, defaulting to 1.
    /// </summary>
    public void SetCurrentLevel() {
        startLevel = PlayerPrefs.GetInt("StartLevel" + CurrentTheme, 1);
        currentPoints = startLevel;
        currentPointsText.text = currentPoints.ToString();
        levelText.text = "Level: " + startLevel;
    }

    void OnInterstitialsAvailable(string orientation) {
        if(!interstitialShown) {
            interstitialShown = true;
            Tapdaq.ShowInterstitial();
        }
    }

    void Update() {

    }

    /// <summary>
    /// Resets run state, picks the speed tier, places the first target and starts spinning.
    /// Example: startLevel 20 uses rotateSpeed6, and any tier above maxRotateSpeed is cut down to
    /// it.
    /// </summary>
    public void StartGame() {
        isContinued = false;
        secondChanceUsed = false;
        isContinueEnabled = false;

        isTapIncrement = true;
        currentTapSound = 0;
        direction = -1;
        isColorRepeated = false;

        starCount = 0;
        // The first star shows after 2 to 7 placed targets, because the integer Random.Range
        // excludes its upper bound.
        generateNextStar = starCount + UnityEngine.Random.Range(2, 8);

        if(startLevel >= 76) {
            finalSpeed = maxRotateSpeed;
        }
        else if(startLevel >= 51) {
            finalSpeed = rotateSpeed8;
        }
        else if(startLevel >= 31) {
            finalSpeed = rotateSpeed7;
        }
        else if(startLevel >= 16) {
            finalSpeed = rotateSpeed6;
        }
        else if(startLevel >= 5) {
            finalSpeed = rotateSpeed5;
        }
        else if(startLevel == 4) {
            finalSpeed = rotateSpeed4;
        }
        else if(startLevel == 3) {
            finalSpeed = rotateSpeed3;
        }
        else if(startLevel == 2) {
            finalSpeed = rotateSpeed2;
        }
        else {
            finalSpeed = rotateSpeed;
        }

        if(finalSpeed > maxRotateSpeed) {
            finalSpeed = maxRotateSpeed;
        }

        currentPoints = startLevel;
        currentPointsText.text = currentPoints.ToString();

        arrowPointer.color = arrowNormal;
        // The first step is 2, 3 or 4, matching stripe colors 3, 4 or 5 on the pointer.
        int temp = UnityEngine.Random.Range(2, 5);
        if(temp == 2) {
            arrowPointer.color = stripeColor3;
        }
        else if(temp == 3) {
            arrowPointer.color = stripeColor4;
        }
        else if(temp == 4) {
            arrowPointer.color = stripeColor5;
        }
        lastTarget = temp;

        target.gameObject.SetActive(false);
        StopCoroutine("HighlightStripe");
        targetHL.gameObject.SetActive(false);
        // With direction -1, step 2 gives -12 - 48 = -60 degrees, step 3 gives -84 and step 4
        // gives -108: 24 degrees per step, offset by 12.
        target.localEulerAngles = Vector3.forward * (-12 + 24 * temp * direction);

        target.gameObject.SetActive(true);
        // Only theme index 5 pulses the target stripe.
        if(CurrentTheme == 5) {
            StopCoroutine("HighlightStripe");
            StartCoroutine("HighlightStripe");
        }

        isActive = true;
        tapText.gameObject.SetActive(false);
        buttonRate.SetActive(false);
        buttonTwitter.SetActive(false);

        StartCoroutine("RotateArrow");

        // Preloads an interstitial and a rewarded video during play, so they can be ready at the
        // end of the run.
        MasterCenter.instance.FetchHeyzapAd();
        MasterCenter.instance.FetchHZRewardVideo();
    }

    /// <summary>
    /// Ends a run for both win and loss: stops spinning and the stripe pulse, hides the tap area
    /// and star, and counts the game; levelWin picks between unlocking share and rate buttons and
    /// showing the game-over background.
    /// </summary>
    public void StopGame() {
        isActive = false;
        tapObject.SetActive(false);
        starImage.gameObject.SetActive(false);
        StopCoroutine("HighlightStripe");
        targetHL.gameObject.SetActive(false);

        StopCoroutine("RotateArrow");

        gamesPlayed++;

        if(beatNewLevel) {
            beatNewLevel = false;
        }

        if(levelWin) {
            // The rate prompt is queued only after a win, when the saved level for this theme is
            // above 15 and at least 10 games have been played this session; EnableTap shows it
            // later.
            if(PlayerPrefs.GetInt("StartLevel" + CurrentTheme) > 15 && gamesPlayed >= 10) {
                showRate = true;
            }
            if(startLevel > 7) {
                buttonRate.SetActive(true);
                buttonTwitter.SetActive(true);
            }
        }
        else {
            // On a loss, the overlay themes also tint the background to grey (140 of 255), and
            // theme index 2 turns its labels white.
            bgImage.sprite = gameOverSprite;
            if(useGameOverOverlay) {
                bgImage.color = new Color32(140, 140, 140, 255);
            }

            if(currentTheme == 2) {
                levelText.color = UnityEngine.Color.white;
                totalStarsText.color = UnityEngine.Color.white;
            }
        }

    }

    /// <summary>
    /// gameOver makes the next tap go to EnableTap instead of starting a new run; ShakeWheel then
    /// plays the loss sequence and re-enables tapping.
    /// </summary>
    public void GameOver() {
        levelWin = false;
        gameOver = true;
        target.gameObject.SetActive(false);

        StopGame();

        StartCoroutine("ShakeWheel");
    }

    /// <summary>
    /// Decides whether the continue offer appears, based on level tier and hits still left. Tiers
    /// 76+ (≤30 left), 41+ (≤20) and 26+ (≤10) allow two offers per run, tiers 15+ (≤5) and 11+
    /// (≤3) allow one. Example: level 30 with 8 left gives true and uses the first chance; a second
    /// loss in that run gives true and sets isContinued, and later calls return false.
    /// </summary>
    public bool ShouldShowVideo() {
        if(isContinued)
            return false;

        if(startLevel >= 76)
            if(currentPoints <= 30) {
                if(!secondChanceUsed) {
                    secondChanceUsed = true;
                    return true;
                }
                else {
                    isContinued = true;
                    return true;
                }
            }

        if(startLevel >= 41)
            if(currentPoints <= 20) {
                if(!secondChanceUsed) {
                    secondChanceUsed = true;
                    return true;
                }
                else {
                    isContinued = true;
                    return true;
                }
            }

        if(startLevel >= 26)
            if(currentPoints <= 10) {
                if(!secondChanceUsed) {
                    secondChanceUsed = true;
                    return true;
                }
                else {
                    isContinued = true;
                    return true;
                }
            }

        if(startLevel >= 15)
            if(currentPoints <= 5) {
                isContinued = true;
                return true;
            }

        if(startLevel >= 11)
            if(currentPoints <= 3) {
                isContinued = true;
                return true;
            }

        return false;
    }

    /// <summary>
    /// Only makes the panel active; ShakeWheel fades it in and slides it into place.
    /// </summary>
    public void ShowContinue() {
        StopCoroutine("RotateArrow");
        continuePanel.SetActive(true);
    }

    public void OnContinueYes() {
        isRewardVideoContinue = true;
        MasterCenter.instance.ShowHZRewardVideo();
    }

    /// <summary>
    /// Declining moves the panel back to its hidden position and runs OnTap, which ends up in
    /// EnableTap because gameOver is still set.
    /// </summary>
    public void OnContinueNo() {
        continuePanel.SetActive(false);
        continuePanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -250);
        OnTap();
    }

    /// <summary>
    /// With the continue flag it restores play visuals and arms isContinueEnabled, so the next tap
    /// calls Continue with currentPoints unchanged; otherwise it grants 20 stars through the
    /// persisting setter.
    /// </summary>
    public void VideoSuccess() {
        if(isRewardVideoContinue) {
            isContinueEnabled = true;
            continuePanel.SetActive(false);
            continuePanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -250);

            bgImage.sprite = gameSprite;
            levelText.color = themes[currentTheme].levelTextColor;
            totalStarsText.color = themes[currentTheme].levelTextColor;
            bgImage.color = new Color32(255, 255, 255, 255);
            arrowPointer.color = arrowNormal;
            wheel.rotation = Quaternion.identity;
        }
        else {
            TotalStars += 20;
            SoundManager.instance.PlayReward();
        }
    }

    /// <summary>
    /// Resumes a lost run without resetting points, speed or star schedule; it places a fresh
    /// first-style target (steps 2–4 with direction -1) in the same way as StartGame.
    /// </summary>
    public void Continue() {
        isActive = true;
        gameOver = false;

        arrowPointer.color = arrowNormal;

        bgImage.sprite = gameSprite;
        levelText.color = themes[currentTheme].levelTextColor;
        totalStarsText.color = themes[currentTheme].levelTextColor;
        bgImage.color = new Color32(255, 255, 255, 255);

        direction = -1;
        int temp = UnityEngine.Random.Range(2, 5);
        if(temp == 2) {
            arrowPointer.color = stripeColor3;
        }
        else if(temp == 3) {
            arrowPointer.color = stripeColor4;
        }
        else if(temp == 4) {
            arrowPointer.color = stripeColor5;
        }
        lastTarget = temp;

        target.gameObject.SetActive(false);
        target.localEulerAngles = Vector3.forward * (-12 + 24 * temp * direction);

        target.gameObject.SetActive(true);

        StartCoroutine("RotateArrow");
    }

    /// <summary>
    /// Order matters: isContinueEnabled is checked before gameOver, because after a rewarded
    /// continue both are true and the run must resume rather than reset.
    /// </summary>
    public void OnTap() {
        if(isContinueEnabled) {
            isContinueEnabled = false;
            Continue();
            return;
        }

        if(gameOver) {
            gameOver = false;
            EnableTap();
            return;
        }

        if(isActive) {
            bool isSuccess = false;
            // A hit needs the target within angleAccuracy degrees of the arrow; the target is
            // hidden either way, and SetTarget shows it again after a hit.
            float angle = Quaternion.Angle(target.rotation, arrowRotator.rotation);
            if(angle <= angleAccuracy) {
                isSuccess = true;
            }
            target.gameObject.SetActive(false);
            if(isSuccess) {
                bool gotStar = false;
                // Equality means the star placed by the last SetTarget is showing; the award
                // schedules the next star 3 to 7 targets later.
                if(starCount == generateNextStar) {
                    TotalStars++;
                    generateNextStar = starCount + UnityEngine.Random.Range(3, 8);

                    starImage.gameObject.SetActive(false);
                    gotStar = true;
                }

                currentPoints--;
                currentPointsText.text = currentPoints.ToString();
                if(currentPoints <= 0) {
                    if(gotStar) {
                        SoundManager.instance.PlayStar();
                    }
                    SoundManager.instance.PlayWin();

                    // startLevel now names the next level; it is saved and reported only when it
                    // beats the stored best for this theme, and reaching 16 queues the rate
                    // prompt.
                    startLevel++;

                    if(startLevel > PlayerPrefs.GetInt("StartLevel" + CurrentTheme)) {
                        if(startLevel > 7) {
                            beatNewLevel = true;
                        }

                        MasterCenter.instance.Publish(startLevel);

                        PlayerPrefs.SetInt("StartLevel" + CurrentTheme, startLevel);

                        if(startLevel == 16) {
                            showRate = true;
                        }

                        Dictionary<string, object> levelAchieved = new Dictionary<string, object>();
                        levelAchieved["New Level Achieved"] = startLevel;
                        levelAchieved["Theme"] = CurrentTheme;
                        FB.AppEvents.LogEvent("LevelUp", startLevel, levelAchieved);
                    }

                    levelWin = true;
                    StopGame();

                    StartCoroutine("WinAnimLock");
                }
                else {
                    // With more than one clip, hits cycle the sound back and forth; with four
                    // clips the order is 0,1,2,3,2,1,0,1 and so on.
                    if(themes[currentTheme].tapSounds.Length > 1) {
                        SoundManager.instance.good.clip = themes[currentTheme].tapSounds[currentTapSound];
                        if(isTapIncrement) {
                            currentTapSound++;
                            if(currentTapSound >= themes[currentTheme].tapSounds.Length - 1) {
                                isTapIncrement = false;
                            }
                        }
                        else {
                            currentTapSound--;
                            if(currentTapSound <= 0) {
                                isTapIncrement = true;
                            }
                        }
                    }

                    if(gotStar) {
                        SoundManager.instance.PlayStar();
                    }
                    else {
                        SoundManager.instance.PlayGood();
                    }

                    // SetTarget runs before direction is flipped, so the new target is placed
                    // using the direction the wheel was spinning in.
                    SetTarget();
                }
            }
            else {
                GameOver();
            }

            // Flipped after every judged tap, hit or miss, so each new target and spin alternate
            // sides.
            direction = -direction;
        }
        else {
            StartGame();
        }
    }

    /// <summary>
    /// Returns to the ready state: shows the queued rate prompt if the game was never rated,
    /// restores play visuals and sets currentPoints from startLevel, which after a win is already
    /// the next level.
    /// </summary>
    public void EnableTap() {
        if(showRate && !PlayerPrefs.HasKey("Rated")) {
            showRate = false;
            ShowRate();
        }

        bgImage.sprite = gameSprite;
        levelText.color = themes[currentTheme].levelTextColor;
        totalStarsText.color = themes[currentTheme].levelTextColor;
        bgImage.color = new Color32(255, 255, 255, 255);
        arrowPointer.color = arrowNormal;
        wheel.rotation = Quaternion.identity;

        levelText.text = "Level: " + startLevel;
        currentPoints = startLevel;
        currentPointsText.text = currentPoints.ToString();
    }

    /// <summary>
    /// Chooses how many 24-degree steps the target moves: 2–5, or 3–5 right after a 2. A 5 straight
    /// after a 5 is rerolled to 2–4 (or 3–4).
    /// </summary>
    public void SetTarget() {
        int temp = UnityEngine.Random.Range(lastTarget == 2 ? 3 : 2, 6);
        if(temp == 5) {
            if(isColorRepeated == false) {
                isColorRepeated = true;
            }
            else {
                temp = UnityEngine.Random.Range(lastTarget == 2 ? 3 : 2, 5);
                isColorRepeated = false;
            }
        }
        else {
            isColorRepeated = false;
        }

        lastTarget = temp;

        // The branches shift the pointer color through the five stripe colors by step × direction,
        // wrapping: stripe 4 with direction 1 and step 3 becomes 7, wrapped to stripe 2. A step of
        // 5 has no branch, so the color stays, and if two stripe colors are equal the first
        // matching branch wins.
        if(arrowPointer.color == stripeColor1) {
            if(direction == 1) {
                if(temp == 2) {
                    arrowPointer.color = stripeColor3;
                }
                else if(temp == 3) {
                    arrowPointer.color = stripeColor4;
                }
                else if(temp == 4) {
                    arrowPointer.color = stripeColor5;
                }
            }
            else {
                if(temp == 2) {
                    arrowPointer.color = stripeColor4;
                }
                else if(temp == 3) {
                    arrowPointer.color = stripeColor3;
                }
                else if(temp == 4) {
                    arrowPointer.color = stripeColor2;
                }
            }
        }
        else if(arrowPointer.color == stripeColor5) {
            if(direction == 1) {
                if(temp == 2) {
                    arrowPointer.color = stripeColor2;
                }
                else if(temp == 3) {
                    arrowPointer.color = stripeColor3;
                }
                else if(temp == 4) {
                    arrowPointer.color = stripeColor4;
                }
            }
            else {
                if(temp == 2) {
                    arrowPointer.color = stripeColor3;
                }
                else if(temp == 3) {
                    arrowPointer.color = stripeColor2;
                }
                else if(temp == 4) {
                    arrowPointer.color = stripeColor1;
                }
            }
        }
        else if(arrowPointer.color == stripeColor3) {
            if(direction == 1) {
                if(temp == 2) {
                    arrowPointer.color = stripeColor5;
                }
                else if(temp == 3) {
                    arrowPointer.color = stripeColor1;
                }
                else if(temp == 4) {
                    arrowPointer.color = stripeColor2;
                }
            }
            else {
                if(temp == 2) {
                    arrowPointer.color = stripeColor1;
                }
                else if(temp == 3) {
                    arrowPointer.color = stripeColor5;
                }
                else if(temp == 4) {
                    arrowPointer.color = stripeColor4;
                }
            }
        }
        else if(arrowPointer.color == stripeColor4) {
            if(direction == 1) {
                if(temp == 2) {
                    arrowPointer.color = stripeColor1;
                }
                else if(temp == 3) {
                    arrowPointer.color = stripeColor2;
                }
                else if(temp == 4) {
                    arrowPointer.color = stripeColor3;
                }
            }
            else {
                if(temp == 2) {
                    arrowPointer.color = stripeColor2;
                }
                else if(temp == 3) {
                    arrowPointer.color = stripeColor1;
                }
                else if(temp == 4) {
                    arrowPointer.color = stripeColor5;
                }
            }
        }
        else if(arrowPointer.color == stripeColor2) {
            if(direction == 1) {
                if(temp == 2) {
                    arrowPointer.color = stripeColor4;
                }
                else if(temp == 3) {
                    arrowPointer.color = stripeColor5;
                }
                else if(temp == 4) {
                    arrowPointer.color = stripeColor1;
                }
            }
            else {
                if(temp == 2) {
                    arrowPointer.color = stripeColor5;
                }
                else if(temp == 3) {
                    arrowPointer.color = stripeColor4;
                }
                else if(temp == 4) {
                    arrowPointer.color = stripeColor3;
                }
            }
        }

        target.gameObject.SetActive(false);
        // The rotation is added to the current angle, so targets accumulate around the wheel
        // instead of being placed at an absolute angle.
        target.localEulerAngles = target.localEulerAngles + Vector3.forward * 24 * temp * -direction;

        target.gameObject.SetActive(true);

        // Theme 5 also switches the star sprite for contrast: grey on stripe colors 3 and 4, white
        // on the others.
        if(CurrentTheme == 5) {
            if(arrowPointer.color == stripeColor3 || arrowPointer.color == stripeColor4) {
                starImage.sprite = startGrey;
            }
            else {
                starImage.sprite = startWhite;
            }
            StopCoroutine("HighlightStripe");
            StartCoroutine("HighlightStripe");
        }

        // Counting after placement means a star becomes visible on the target whose count equals
        // generateNextStar, and the next hit collects it.
        starCount++;
        if(starCount == generateNextStar) {
            starImage.gameObject.SetActive(true);
        }
    }


    /// <summary>
    /// Pulses a copy of the target in the pointer color from scale 1 up to 1.2 and back. The time
    /// value grows by the fixed timestep on each rendered frame, so the length is counted in
    /// frames; the thresholds 1.19 and 1.01 end each half before Lerp reaches its end value
    /// exactly.
    /// </summary>
    public IEnumerator HighlightStripe() {
        float time = 0;
        targetHL.gameObject.SetActive(true);
        targetHL.GetComponent<Image>().color = arrowPointer.color;

        targetHL.localScale = Vector3.one;

        while(targetHL.localScale.x < 1.19f) {
            time += Time.fixedDeltaTime * 1f;
            targetHL.localScale = Vector3.Lerp(targetHL.localScale, Vector3.one * 1.2f, time);
            yield return 0;
        }

        targetHL.localScale = Vector3.one * 1.2f;
        time = 0;
        while(targetHL.localScale.x > 1.01f) {
            time += Time.fixedDeltaTime * 1f;
            targetHL.localScale = Vector3.Lerp(targetHL.localScale, Vector3.one, time);
            yield return 0;
        }

        targetHL.localScale = Vector3.one;

        targetHL.gameObject.SetActive(false);
    }

    public void OnSettings() {
        SoundManager.instance.PlayButton();
        settingsLevel.text = "Level: " + startLevel;
    }

    public void OnFacebookLike() {
        Application.OpenURL("http://www.facebook.com/belvotec/");
    }

    public void OnFacebook() {
        SoundManager.instance.PlayButton();
    }

    public void OnTwitter() {
        SoundManager.instance.PlayButton();
        StartCoroutine("takeCaptureToTwitter");
    }

    public void OnHeyZapTestSuit() {
        SoundManager.instance.PlayButton();
        MasterCenter.instance.ShowHeyZapTestSuite();
    }

    public void CallbackTwitter(string status) {

    }

    /// <summary>
    /// Applies the level picked in settings to the on-screen counters.
    /// </summary>
    public void OnSettingsClose() {
        SoundManager.instance.PlayButton();
        currentPoints = startLevel;
        currentPointsText.text = currentPoints.ToString();
        levelText.text = "Level: " + startLevel;
    }

    public void OnRemoveAds() {
        SoundManager.instance.PlayButton();
        SmartIAP.Instance().Purchase(MasterCenter.SKU_NOADS);
    }

    public void OnRestore() {
        SoundManager.instance.PlayButton();
        SmartIAP.Instance().RestoreCompletedTransactions();
    }

    public void OnLeaderboards() {
        SoundManager.instance.PlayButton();
        // Show the standard Leaderboard user interface.
        MasterCenter.instance.ShowLeaderboard();
    }

    /// <summary>
    /// Opening the menu for the first time saves ThemeChanged, which stops the blinking hint for
    /// good.
    /// </summary>
    public void OnThemes() {
        if(!PlayerPrefs.HasKey("ThemeChanged")) {
            PlayerPrefs.SetInt("ThemeChanged", 1);
            StopCoroutine("BlinkThemeText");
            themeText.gameObject.SetActive(false);
        }

        SoundManager.instance.PlayButton();
        themesPanel.SetActive(true);

        SetThemeButtons();
        SetHighlight();
    }

    /// <summary>
    /// A theme counts as unlocked when PlayerPrefs has a key equal to its button's GameObject name.
    /// </summary>
    public void CheckThemeUnlock() {
        foreach(ThemeButton button in themeButtons) {
            if(PlayerPrefs.HasKey(button.name)) {
                button.isUnlocked = true;
            }
        }
    }

    public void SetHighlight() {
        for(int i = 0; i < themeButtons.Length; i++) {
            if(i == CurrentTheme) {
                themeButtons[i].highlightObject.SetActive(true);
            }
            else {
                themeButtons[i].highlightObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Unlocked buttons show that theme's saved level (default 1) and locked ones show their star
    /// cost.
    /// </summary>
    public void SetThemeButtons() {
        for(int i = 0; i < themeButtons.Length; i++) {
            if(themeButtons[i].isUnlocked) {
                themeButtons[i].unlockObject.SetActive(false);
                themeButtons[i].themeLevel.text = "Level: " + PlayerPrefs.GetInt("StartLevel" + i, 1);
            }
            else {
                themeButtons[i].unlockObject.SetActive(true);
                themeButtons[i].themeCost.text = themeButtons[i].cost.ToString();
            }
        }
    }

    /// <summary>
    /// Buying takes the cost through the persisting TotalStars setter, saves the unlock key,
    /// refreshes the buttons, then switches theme; too few stars only opens the message panel.
    /// </summary>
    public void OnThemeButtonClick(int index) {
        SoundManager.instance.PlayButton();
        if(themeButtons[index].isUnlocked) {
            CurrentTheme = index;

            SetTheme();

            SetHighlight();
        }
        else {
            if(TotalStars >= themeButtons[index].cost) {
                TotalStars -= themeButtons[index].cost;
                PlayerPrefs.SetInt(themeButtons[index].name, 1);
                themeButtons[index].isUnlocked = true;

                SetThemeButtons();

                CurrentTheme = index;
                SetTheme();

                SetHighlight();
            }
            else {
                messagePanel.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Reloads the start level for the theme that is now current, because each theme keeps its own
    /// progress.
    /// </summary>
    public void OnThemesClose() {
        SoundManager.instance.PlayButton();
        SetCurrentLevel();
        themesPanel.SetActive(false);
    }

    /// <summary>
    /// Marks the video as a star reward, so VideoSuccess adds stars instead of continuing.
    /// </summary>
    public void OnWatchVideo() {
        SoundManager.instance.PlayButton();

        isRewardVideoContinue = false;
        MasterCenter.instance.ShowHZRewardVideo();
    }

    /// <summary>
    /// Steps the chosen level down through 1 to the saved best of the current theme and wraps; with
    /// a best of 5, left from 1 goes to 5 and right from 5 goes to 1.
    /// </summary>
    public void OnLeft() {
        SoundManager.instance.PlayButton();
        if(startLevel > 1) {
            startLevel -= 1;
        }
        else {
            startLevel = PlayerPrefs.GetInt("StartLevel" + CurrentTheme, 1);
        }
        settingsLevel.text = "Level: " + startLevel;
    }

    public void OnRight() {
        SoundManager.instance.PlayButton();
        if(startLevel < PlayerPrefs.GetInt("StartLevel" + CurrentTheme, 1)) {
            startLevel += 1;
        }
        else {
            startLevel = 1;
        }
        settingsLevel.text = "Level: " + startLevel;
    }

    public void ShowRate() {
        ratePanel.SetActive(true);
    }

    public void OnRateNow() {
        SoundManager.instance.PlayButton();
        PlayerPrefs.SetInt("Rated", 1);
        ratePanel.SetActive(false);
        Application.OpenURL("market://details?id=com.belvotec.twistywheel");
    }

    public void OnRateLater() {
        SoundManager.instance.PlayButton();
        ratePanel.SetActive(false);
        // Putting the rate prompt off resets the session game count, so the ten-game wait in
        // StopGame starts again.
        gamesPlayed = 0;
    }

    /// <summary>
    /// Win sequence: the arrow dips and then rises while its color fades back, an interstitial may
    /// show, the wheel slides out left and back in from the right, and tapping is re-enabled
    /// through EnableTap. Each loop advances by the fixed timestep times a speed factor per frame
    /// (12, 7, 4).
    /// </summary>
    IEnumerator WinAnimLock() {
        float time = 0;
        Vector3 startPos = Vector3.up * 470;
        Vector3 endPos = Vector3.up * 450;
        while(time < 1f) {
            time += Time.fixedDeltaTime * 12f;
            arrow.localPosition = Vector3.Slerp(startPos, endPos, time);

            yield return 0;
        }

        yield return new WaitForSeconds(.1f);

        startPos = Vector3.up * 450;
        endPos = Vector3.up * 570;
        arrow.position = startPos;
        Color tempColor = arrowPointer.color;
        time = 0;
        while(time < 1f) {
            time += Time.fixedDeltaTime * 7f;
            arrow.localPosition = Vector3.Slerp(startPos, endPos, time);
            arrowPointer.color = Color.Lerp(tempColor, arrowNormal, time);

            yield return 0;
        }

        arrowPointer.color = arrowNormal;

        arrow.localPosition = endPos;

        // A win resets the loss counter, so the every-fifth-loss ad counts from the last win.
        gameLost = 0;
        // startLevel is already the next level here, so beating level 21 (giving 22) shows an ad
        // and beating 20 (giving 21) does not; every level above 40 shows one, and level 6 only
        // does outside theme 0.
        if(startLevel > 40 || (startLevel > 21 && startLevel % 2 == 0 || startLevel == 19 || startLevel == 15 || startLevel == 11 || (startLevel == 6 && CurrentTheme > 0))) {
            MasterCenter.instance.ShowHeyzapAd();
            yield return new WaitForSeconds(1f);
        }

        startPos = Vector3.zero;
        endPos = Vector3.right * -1250;
        endPos.y = 0;
        time = 0;
        while(time < 1f) {
            time += Time.fixedDeltaTime * 4f;
            wheelParent.localPosition = Vector3.Lerp(startPos, endPos, time);

            yield return 0;
        }

        // Points are reset while the wheel is off screen, so the new count is in place when it
        // slides back in.
        currentPoints = startLevel;
        currentPointsText.text = currentPoints.ToString();

        startPos = Vector3.right * 1250;
        startPos.y = 0;
        endPos = Vector3.zero;
        wheelParent.localPosition = startPos;
        wheel.eulerAngles = Vector3.zero;
        arrow.localPosition = Vector3.up * 470;
        time = 0;
        while(time < 1f) {
            time += Time.fixedDeltaTime * 4f;
            wheelParent.localPosition = Vector3.Lerp(startPos, endPos, time);

            yield return 0;
        }

        wheelParent.localPosition = endPos;

        tapObject.SetActive(true);

        EnableTap();
    }

    /// <summary>
    /// Spins the wheel once over a lerp from 0 to 360 degrees, then snaps it back to zero.
    /// </summary>
    IEnumerator WinAnim() {
        Vector3 targetEulerAngles = Vector3.forward * 360;
        Vector3 startEulerAngle = Vector3.zero;

        float time = 0;
        while(time < 1f) {
            time += Time.fixedDeltaTime;
            wheel.eulerAngles = Vector3.Lerp(startEulerAngle, targetEulerAngles, time);
            yield return 0;
        }

        wheel.eulerAngles = startEulerAngle;
    }

    /// <summary>
    /// Tilts the wheel 10 degrees toward the current direction, then sets it back to zero.
    /// </summary>
    IEnumerator GameOverAnim() {
        Vector3 targetEulerAngles = Vector3.forward * 10 * direction;
        Vector3 startEulerAngle = Vector3.zero;

        float time = 0;
        while(time < 1f) {
            time += Time.fixedDeltaTime * 8f;
            wheel.eulerAngles = Vector3.Lerp(startEulerAngle, targetEulerAngles, time);
            yield return 0;
        }

        targetEulerAngles = Vector3.zero;
        time = 0;
        while(time < 1f) {
            time += Time.fixedDeltaTime * 8f;
            wheel.eulerAngles = Vector3.Lerp(startEulerAngle, targetEulerAngles, time);
            yield return 0;
        }

        wheel.eulerAngles = startEulerAngle;
    }

    /// <summary>
    /// Loss sequence: shakes the wheel with random integer offsets from -10 to 9 for 0.2 time
    /// units, then offers a continue if ShouldShowVideo allows it, fading in every Image and Text
    /// under the panel's first child while moving it to the center.
    /// </summary>
    IEnumerator ShakeWheel() {
        float time = 0;
        SoundManager.instance.PlayGameOver();

        while(time < 0.2f) {
            time += Time.fixedDeltaTime;
            wheel.localPosition = new Vector3(UnityEngine.Random.Range(-10, 10), UnityEngine.Random.Range(-10, 10), UnityEngine.Random.Range(-10, 10));
            yield return 0;
        }

        wheel.localPosition = Vector3.zero;

        if(ShouldShowVideo()) {
            ShowContinue();

            time = 0;
            while(time < 1f) {
                time += Time.fixedDeltaTime;
                Color targetColor;

                Image[] temp = continuePanel.transform.GetChild(0).GetComponentsInChildren<Image>();
                foreach(Image img in temp) {
                    targetColor = img.color;
                    targetColor.a = Mathf.Lerp(0f, 1f, time);
                    img.color = targetColor;
                }

                Text[] tempText = continuePanel.transform.GetChild(0).GetComponentsInChildren<Text>();
                foreach(Text txt in tempText) {
                    targetColor = txt.color;
                    targetColor.a = Mathf.Lerp(0f, 1f, time);
                    txt.color = targetColor;
                }

                continuePanel.transform.localPosition = Vector3.Lerp(continuePanel.transform.localPosition, Vector3.zero, time);

                yield return 0;
            }

        }

        // Every fifth loss since the last win triggers an interstitial.
        gameLost += 1;
        if(gameLost % 5 == 0) {
            MasterCenter.instance.ShowHeyzapAd();
        }

        tapObject.SetActive(true);
    }

    /// <summary>
    /// Rotates by finalSpeed degrees each frame with no deltaTime scaling, so the spin speed
    /// follows the frame rate; StopCoroutine("RotateArrow") is the only way it ends.
    /// </summary>
    IEnumerator RotateArrow() {
        while(true) {
            wheel.Rotate(Vector3.forward * -direction * finalSpeed);
            yield return 0;
        }
    }

    /// <summary>
    /// Waits for end of frame so ReadPixels captures the finished back buffer, stores the PNG bytes
    /// and their length in fields, then opens the share link after a second.
    /// </summary>
    IEnumerator takeCaptureToTwitter() {
        yield return new WaitForEndOfFrame();
        Texture2D screenshot = new Texture2D(Screen.width, Screen.height);
        screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenshot.Apply();
        imgBytes = screenshot.EncodeToPNG();
        imgLength = (uint)imgBytes.Length;

        yield return new WaitForSeconds(1);

        TwitterShare();
    }

    /// <summary>
    /// The tweet text includes the saved best level for the current theme, not the level just
    /// played; both query values are URL-escaped.
    /// </summary>
    public void TwitterShare() {
        Application.OpenURL(TWITTER_ADDRESS +
            "?text=" + WWW.EscapeURL("I just made it to level " + PlayerPrefs.GetInt("StartLevel" + CurrentTheme) + " in Twisty Wheel. Can you beat me? https://play.google.com/store/apps/details?id=com.belvotec.twistywheel") +
            "&lang=" + WWW.EscapeURL(TWEET_LANGUAGE));

    }

    /// <summary>
    /// Fades the theme hint from transparent to opaque and back, then waits half a second, looping
    /// until OnThemes stops it by name.
    /// </summary>
    IEnumerator BlinkThemeText() {
        float time = 0;
        Color startColor = Color.white;
        Color targetColor = Color.white;
        startColor.a = 0;
        targetColor.a = 1;

        while(true) {
            time = 0;
            while(time < 1f) {
                time += Time.fixedDeltaTime;
                themeText.color = Color.Lerp(startColor, targetColor, time);

                yield return 0;
            }

            time = 0;
            while(time < 1f) {
                time += Time.fixedDeltaTime;
                themeText.color = Color.Lerp(targetColor, startColor, time);

                yield return 0;
            }

            yield return new WaitForSeconds(0.5f);
        }
    }

    public void ShowHowToPlay() {
        StartCoroutine("HowToPlayAnim", true);
    }

    /// <summary>
    /// Stops a running fade first, so a show that is still fading in cannot overwrite the hide.
    /// </summary>
    public void HideHowToPlay() {
        StopCoroutine("HowToPlayAnim");
        StartCoroutine("HowToPlayAnim", false);
    }

    /// <summary>
    /// Activates the panel so the fade is visible and leaves it active only when showing; alpha
    /// ends exactly at the target value after the loop.
    /// </summary>
    IEnumerator HowToPlayAnim(bool show) {
        CanvasGroup howToPlayCanvas = howToPlayPanel.GetComponent<CanvasGroup>();

        howToPlayCanvas.alpha = 0;
        howToPlayPanel.SetActive(true);
        float startAlpha = show ? 0 : 1;
        float endAlpha = show ? 1 : 0;
        float time = 0;
        while(time < 1f) {
            time += Time.fixedDeltaTime;
            howToPlayCanvas.alpha = Mathf.Lerp(startAlpha, endAlpha, time);

            yield return 0;
        }

        howToPlayCanvas.alpha = endAlpha;
        howToPlayPanel.SetActive(show);
    }
}
