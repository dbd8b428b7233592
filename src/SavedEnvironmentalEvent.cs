/*
 * Serializable record of an environmental event's type name, time left and position.
 */
using UnityEngine;

[System.Serializable]
public class SavedEnvironmentalEvent
{
	public string randomEventSpecified;
	public float eventTimeLeft;

	public float eventPositionX;
	public float eventPositionY;
	public float eventPositionZ;
}
