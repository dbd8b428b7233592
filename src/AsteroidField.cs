/*
 * Environmental event that fades in overlay sprites, keeps an asteroid group active for eventTime
 * seconds, then hides it, fades the overlay out and destroys itself. While it runs, each save
 * records its RandomEvent type, its position and the seconds left.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AsteroidField : FadeInOutEvent
{
	public GameObject overlay;
	public GameObject asteroidsParent;
	public float eventTime;
	public float eventDisappearsTime;
	
	/// <summary>
	/// Replaces the base Awake without calling it, so renderers come from the overlay's children
	/// rather than from this object's own children.
	/// </summary>
	public override void Awake()
	{
		for(int i = 0; i < overlay.transform.childCount; i++)
		{
			spriteRendererList.Add (overlay.transform.GetChild(i).GetComponent<SpriteRenderer>());
		}
		SetSpritesAlphaToZero();
	}
	
	void Start()
	{
		SaveMaster.SaveEvent += SaveFunction;
		StartCoroutine (FadeInSprites());
		StartCoroutine (DisappearAfterTime(eventTime));
		// Started at 100 s with eventTime 30, a save taken at 110 s stores 20 seconds left.
		eventDisappearsTime = Time.time + eventTime;
	}
	
	void SetColorAccordingToAmbient()
	{
		for(int i = 0; i < spriteRendererList.Count; i++)
		{
			Color newColor = BackgroundController.instance.unitTintColor;
			newColor.a = 0.35f;
			spriteRendererList[i].color = newColor;
		}
	}
	
	IEnumerator DisappearAfterTime(float timeInSeconds)
	{
		// With eventTime 30 the asteroids vanish at 28 s and the object is destroyed at 30 s; it
		// leaves the save event before fading.
		yield return new WaitForSeconds (timeInSeconds - 2f);
		SaveMaster.SaveEvent -= SaveFunction;
		asteroidsParent.SetActive (false);
		StartCoroutine (FadeOutSprites());
		yield return new WaitForSeconds (2f);
		Destroy(gameObject);
	}
	
	void OnDestroy()
	{
		SaveMaster.SaveEvent -= SaveFunction;
	}
	
	void SaveFunction(object sender, System.EventArgs args)
	{
		SavedEnvironmentalEvent newSavedEnvironmentalEvent = new SavedEnvironmentalEvent();
        newSavedEnvironmentalEvent.randomEventSpecified = transform.GetComponent<RandomEvent>().randomEventSpecified.ToString();
        newSavedEnvironmentalEvent.eventTimeLeft = eventDisappearsTime - Time.time;
        newSavedEnvironmentalEvent.eventPositionX = transform.position.x;
        newSavedEnvironmentalEvent.eventPositionY = transform.position.y;
        newSavedEnvironmentalEvent.eventPositionZ = transform.position.z;
		
        SaveMaster.instance.GetListForScene().savedEnvironmentalEvents.Add(newSavedEnvironmentalEvent);
	}
}
