/*
 * Plain serializable data for one theme: colors, menu and background sprites, and audio clips,
 * which the Unity inspector can set.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Theme {
	public Color levelTextColor;
	public Sprite settingsSprite;
	public Sprite leaderboardSprite;
	public Sprite themesSprite;
	public Sprite rateSprite;
	public Sprite wheelSprite;

	public Sprite backgroundGameSprite;
	public Sprite backgroundGameOverSprite;
	public bool isOverlay;

	public Color stripe1;
	public Color stripe2;
	public Color stripe3;
	public Color stripe4;
	public Color stripe5;
	
	public AudioClip bgMusic;
	public AudioClip deathSound;
	/// <summary>
	/// This is an array, so a theme can hold any number of tap clips, including none.
	/// </summary>
	public AudioClip[] tapSounds;
}
