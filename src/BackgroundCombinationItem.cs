/*
 * One background choice: camera colour, unit tint, and main and secondary graphics.
 */
using UnityEngine;

[System.Serializable]
public class BackgroundCombinationItem {
	public Color bgCameraColor;
	public Color unitTintColor;
	public BackgroundController.BGGraphic bgMainGraphic;
	public BackgroundController.BGGraphic bgSecondaryGraphic;
}
