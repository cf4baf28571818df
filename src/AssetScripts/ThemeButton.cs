/*
 * Serializable data for one theme's shop button: its cost, its unlock flag and the scene objects
 * and text labels it links to.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ThemeButton {
	public string name;
	public int cost;
	public GameObject unlockObject;
	public GameObject highlightObject;
	public Text themeLevel;
	public Text themeCost;
	public bool isUnlocked;
}
