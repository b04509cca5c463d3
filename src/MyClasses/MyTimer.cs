namespace MyClasses
{
	/// <summary>
	/// A countdown in seconds, advanced by whoever owns it (AccountManager.Update).
	/// </summary>
	public class MyTimer
	{
		private float mDuration;
		private float mElapsed;

		public MyTimer(float duration)
		{
			SetTime(duration);
		}

		/// <summary>
		/// Restarts the countdown with a new duration.
		/// </summary>
		public void SetTime(float duration)
		{
			mDuration = duration;
			mElapsed = 0;
		}

		public void Update(float deltaTime)
		{
			if (mElapsed < mDuration)
			{
				mElapsed += deltaTime;
			}
		}

		public bool IsDone()
		{
			return mElapsed >= mDuration;
		}
	}
}
