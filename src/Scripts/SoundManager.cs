/*
 * Gives other scripts one place to play the game's sounds: Awake stores this object in the static
 * instance, replacing any earlier one, and each method starts or stops one assigned AudioSource.
 * Only the background music has a stop method.
 */
using UnityEngine;
using System.Collections;

public class SoundManager : MonoBehaviour {
    public static SoundManager instance = null;

    public AudioSource bgMusic;
    public AudioSource gameOver;
    public AudioSource good;
    public AudioSource star;
    public AudioSource win;
    public AudioSource button;
    public AudioSource reward;

    void Awake() {
        instance = this;
    }

    public void PlayBgMusic() {
        bgMusic.Play();
    }

    public void StopBgMusic() {
        bgMusic.Stop();
    }

    public void PlayGood() {
        good.Play();
    }

    public void PlayStar() {
        star.Play();
    }

    public void PlayWin() {
        win.Play();
    }

    public void PlayButton() {
        button.Play();
    }

    public void PlayReward() {
        reward.Play();
    }

    public void PlayGameOver() {
        gameOver.Play();
    }
}
