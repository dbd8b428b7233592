using UnityEngine;

namespace TransitionalObjects
{
	/// <summary>
	/// Runs Transition from 0 to 1 over duration seconds, once, on parent (this object when unset).
	/// </summary>
	public class BaseTransition : MonoBehaviour
	{
		public GameObject parent;
		public float duration = 1.0f;
		private float timer;

		void Start()
		{
			if(parent==null) parent = gameObject;
			Transition(0);
		}

		void Update()
		{
			if(timer>=duration) return;
			timer += Time.deltaTime;
			Transition(System.Math.Min(timer/duration, 1.0f));
		}

		protected virtual void Transition(float percentage)
		{
		}

		public virtual void Clone(BaseTransition other)
		{
			parent   = other.parent;
			duration = other.duration;
		}
	}
}
