/*
 * Keeps the object at a fixed distance from pivotObject, measured in Awake. Each frame, direction1
 * turns about its local z axis by speed degrees per second, and the object is placed along
 * direction1's right axis.
 */
using UnityEngine;

public class Orbit2D : MonoBehaviour {
	public Transform pivotObject;
	public float distance;
	public Transform direction1;
	public float speed = 1.0f;
	
	void Awake () 
	{
		distance = Vector3.Distance(transform.position, pivotObject.position);
	}
	
	void Update () 
	{
		direction1.Rotate	(Vector3.forward, (speed * Time.deltaTime), Space.Self);
		transform.position = pivotObject.position;
		transform.position += direction1.right * distance;
	}
}
