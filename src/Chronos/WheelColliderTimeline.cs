namespace Chronos
{
	public class WheelColliderTimeline : ComponentTimeline<UnityEngine.WheelCollider>
	{
		private float _spring;
		private float _damper;
		private float _targetPosition;
	
		public WheelColliderTimeline (Timeline timeline, UnityEngine.WheelCollider component) : base (timeline, component){}
	
		public float spring
		{
			get
			{
				return _spring;
			}
			set
			{
				_spring = value;
				AdjustProperties ();
			}
		}
	
		public float damper
		{
			get
			{
				return _damper;
			}
			set
			{
				_damper = value;
				AdjustProperties ();
			}
		}
	
		public float targetPosition
		{
			get
			{
				return _targetPosition;
			}
			set
			{
				_targetPosition = value;
				AdjustProperties ();
			}
		}
	
		public override void CopyProperties (UnityEngine.WheelCollider source)
		{
			// JointSpring is a struct, so the getter returns a copy. Its three values are read
			// from that copy.
			UnityEngine.JointSpring suspensionSpring = source.suspensionSpring;
			_spring = suspensionSpring.spring;
			_damper = suspensionSpring.damper;
			_targetPosition = suspensionSpring.targetPosition;
		}
	
		public override void AdjustProperties (float timeScale)
		{
			// The suspension spring has to be read as a copy and assigned back as a whole.
			// Changing a field on the returned struct would not reach the collider.
			// The stored spring and damper are scaled by the absolute time scale.
			UnityEngine.JointSpring suspensionSpring = component.suspensionSpring;
			suspensionSpring.spring = spring * UnityEngine.Mathf.Abs (timeScale);
			suspensionSpring.damper = damper * UnityEngine.Mathf.Abs (timeScale);
			suspensionSpring.targetPosition = targetPosition;
			component.suspensionSpring = suspensionSpring;
		}
	}
}
