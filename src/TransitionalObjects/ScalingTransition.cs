/*
 * A transition step that blends localScale linearly from startPoint to endPoint by the percentage
 * BaseTransition supplies. Clone copies both endpoints from another ScalingTransition.
 */
using UnityEngine;

namespace TransitionalObjects
{
	[AddComponentMenu("")]
	public class ScalingTransition : BaseTransition
	{
		public Transform transform;
		
		public Vector3 startPoint= Vector3.zero;
		public Vector3 endPoint  = Vector3.one;

    protected override void Transition(float transitionPercentage)
    {
      // If no transform is assigned, the parent's transform is used, chosen on the first call.
      if(transform==null) transform = parent.transform;
      // For example, with the default values, 0.5 gives a scale of (0.5, 0.5, 0.5).
      transform.localScale = startPoint + (endPoint-startPoint) * transitionPercentage;
    }

		
		public override void Clone(BaseTransition other)
		{
			base.Clone(other);
			
			// The cast throws if other is not a ScalingTransition. The transform field is not
			// copied.
			ScalingTransition t = (ScalingTransition)other;
			
			startPoint = t.startPoint;
			endPoint   = t.endPoint;
		}
	}
}
