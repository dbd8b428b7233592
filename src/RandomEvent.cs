/*
 * Marks a GameObject with its RandomEvents.RandomEventSpecified value, which is read when saving.
 */
using UnityEngine;

public class RandomEvent : MonoBehaviour
{
	public RandomEvents.RandomEventSpecified randomEventSpecified;
}
