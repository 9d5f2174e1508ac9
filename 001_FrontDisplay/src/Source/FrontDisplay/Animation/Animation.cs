namespace FrontDisplay
{
	public static class Animation
	{
		public const int TimerInterval = 20;
		public const int AnimationDuration = 500;
		public const double AnimationStep = 20.0/500.0;

		public static readonly IAnimation MoveRight = new MoveRightAnimation();
		public static readonly IAnimation MoveLeft = new MoveLeftAnimation();
		public static readonly IAnimation MoveUp = new MoveUpAnimation();
		public static readonly IAnimation MoveDown = new MoveDownAnimation();
		public static readonly IAnimation Fadeout = new FadeoutAnimation();
	}
}
