/*
 * Base for events whose direct-child sprites start invisible and fade in or out over 50 steps of
 * 0.02 alpha, waiting about one frame per step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FadeInOutEvent : MonoBehaviour
{
	public List<SpriteRenderer> spriteRendererList;
	public float maxAlphaOnSprites;
	
	public virtual void Awake ()
	{
		spriteRendererList = new List<SpriteRenderer>();
		for(int i = 0; i < transform.childCount; i++)
		{
			if(transform.GetChild(i).GetComponent<SpriteRenderer>() != null)
			{
				spriteRendererList.Add (transform.GetChild(i).GetComponent<SpriteRenderer>());
			}
		}
		SetSpritesAlphaToZero();
	}
	
	public virtual void SetSpritesAlphaToZero ()
	{
		for(int i = 0; i < spriteRendererList.Count; i++)
		{
			Color newColor = spriteRendererList[i].color;
			newColor.a = 0f;
			spriteRendererList[i].color = newColor;
		}
	}
	
	public virtual IEnumerator FadeInSprites ()
	{
		// Delays the first step until the end of the current frame.
		yield return new WaitForEndOfFrame();
		
		for(int i = 0; i < 50; i++)
		{
			for(int n = 0; n < spriteRendererList.Count; n++)
			{
				Color newColor = spriteRendererList[n].color;
				newColor.a += 0.02f;
				// Alpha rises only while the new value stays at or below maxAlphaOnSprites. With
				// 0.3, the sprites stop near 0.3 and later steps leave them unchanged.
				if(newColor.a <= maxAlphaOnSprites)
				{
					spriteRendererList[n].color = newColor;
				}
			}

			if(Time.deltaTime > 0f)
			{
				yield return new WaitForSeconds(Time.deltaTime);
			}
			else
			{
				// Falls back to a fixed 0.013 s wait when deltaTime is zero.
				yield return new WaitForSeconds(0.013f);
			}
		}
	}
	
	public virtual IEnumerator FadeOutSprites ()
	{
		yield return new WaitForEndOfFrame();
		for(int i = 0; i < 50; i++)
		{
			for(int n = 0; n < spriteRendererList.Count; n++)
			{
				Color newColor = spriteRendererList[n].color;
				// There is no lower clamp on alpha; disabling the renderers after the loop is what
				// finally hides them.
				newColor.a -= 0.02f;
				spriteRendererList[n].color = newColor;
			}
			
			if(Time.deltaTime > 0f)
			{
				yield return new WaitForSeconds(Time.deltaTime);
			}
			else
			{
				yield return new WaitForSeconds(0.013f);
			}
		}
        for(int n = 0; n < spriteRendererList.Count; n++)
        {
            spriteRendererList[n].enabled = false;
        }
	}
}
