/*
 * Scrolls the renderer's main texture by scrollSpeed UV units per second and keeps the offset
 * wrapped into [0, 1).
 */
using UnityEngine;

public class LoopingSprite : MonoBehaviour {
	public Renderer renderer;
	
	public Vector2 scrollSpeed;
	private Vector2 offset;
	
	void Update () 
	{
		offset += (scrollSpeed*Time.deltaTime);
		// C# % keeps the sign, so -0.25 stays -0.25 here and becomes 0.75 below.
		offset.x = offset.x%1.0f;
		offset.y = offset.y%1.0f;
		
		if(offset.x<0.0f) offset.x+=1.0f;
		if(offset.y<0.0f) offset.y+=1.0f;
		
		renderer.material.SetTextureOffset ("_MainTex", offset);
	}
}
