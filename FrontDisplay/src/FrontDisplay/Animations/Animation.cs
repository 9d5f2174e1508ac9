/*
 * Holds the shared animation timing, in which each 20 ms timer tick moves a 500 ms animation
 * forward by 0.04 of its progress. It also holds one shared instance of each transition kind.
 */
namespace FrontDisplay
{
	public static class Animation
	{
		public const int TimerInterval = 20;
		public const int AnimationDuration = 500;
		public const double AnimationStep = (double)TimerInterval/AnimationDuration;

		public static readonly IAnimation MoveRight = new MoveRightAnimation();
		public static readonly IAnimation MoveLeft = new MoveLeftAnimation();
		public static readonly IAnimation MoveUp = new MoveUpAnimation();
		public static readonly IAnimation MoveDown = new MoveDownAnimation();
		public static readonly IAnimation Fadeout = new FadeoutAnimation();
	}
}
