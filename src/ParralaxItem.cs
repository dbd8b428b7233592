/*
 * Moves the object at a random velocity chosen once in Start from the box between minDirection and
 * maxDirection, and spins it about rotationAxis at rotationSpeed degrees per second.
 */
using UnityEngine;

internal class ParralaxItem : MonoBehaviour
{
	public Vector3 minDirection;
	public Vector3 maxDirection;
	public Vector3 rotationAxis;
	
	public float rotationSpeed;
	
	Vector3 direction;
	public float scale = 1.0f;
	// Use this for initialization
	void Start () 
	{
		// Each axis is drawn separately, and equal min and max values fix that axis.
		direction = new Vector3(Random.Range(minDirection.x,maxDirection.x),
		                        Random.Range(minDirection.y,maxDirection.y),
		                        Random.Range(minDirection.z,maxDirection.z));
	}
	
	// Update is called once per frame
	void Update () 
	{
		// scale is read every frame, so changing it at runtime changes the speed immediately.
		transform.position = transform.position +  (direction * Time.deltaTime * scale);
		transform.Rotate(rotationAxis, rotationSpeed * Time.deltaTime);
	}
}
