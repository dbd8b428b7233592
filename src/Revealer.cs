/*
 * Holds two radius values; the example's ships set radius to 5.
 */
using UnityEngine;

namespace LorraNex {
	public class Revealer : MonoBehaviour {
		public float radius;
		public float setRevealRadius;
	}
}
