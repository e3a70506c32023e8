/*
 * Keeps the trail renderer's unscaled trail time and writes it to the component divided by the
 * absolute time scale.
 */
namespace Chronos
{
	public class TrailRendererTimeline : ComponentTimeline<UnityEngine.TrailRenderer>
	{
		private float _time;
	
		public TrailRendererTimeline (Timeline timeline, UnityEngine.TrailRenderer component) : base (timeline, component){}
	
		public float time
		{
			get
			{
				return _time;
			}
			set
			{
				_time = value;
				AdjustProperties ();
			}
		}
	
		public override void CopyProperties (UnityEngine.TrailRenderer source)
		{
			_time = source.time;
		}
	
		public override void AdjustProperties (float timeScale)
		{
			// Example: a stored time of 2 at a scale of 0.5 or -0.5 gives a component time of 4.
			component.time = time / UnityEngine.Mathf.Abs (timeScale);
		}
	}
}
