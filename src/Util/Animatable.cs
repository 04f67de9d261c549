/**
 * Battlepaths
 * Animatable.cs
 * Allows to retrieve animation frames based on time passed.
 */

namespace Battlepaths.Util
{
	public class Animatable
	{
		public delegate void dCallbackFunction(Animatable a);		//!< Delegate for animation callbacks.
		private bool callbackDone_;
		private bool changed_;
		private int currentSpriteIndex_;
		private int spriteIndex_;
		private int startTime_;
		private int stopTime_;
		private float progress_;
		private int runningTime_;

		// Property CallBackFunction
		public Animatable.dCallbackFunction CallBackFunction { get; set; }
		// Property BidirectionalFrameSequence
		public bool BidirectionalFrameSequence { get; set; }
		// Property Duration
		public int Duration { get; set; }
		// Property Finished
		public bool Finished { get; set; }
		// Property FloatAcceleration
		public int FloatAcceleration { get; set; }
		// Property FloatAngle
		public float FloatAngle { get; set; }
		// Property FloatRotated
		public bool FloatRotated { get; set; }
		// Property FloatVector
		public IntTupel FloatVector { get; set; }
		// Property FrameDuration
		public int FrameDuration { get; set; }
		// Property IsBlocking
		public bool IsBlocking { get; set; }
		// Property NumberOfFrames
		public int NumberOfFrames { get; set; }
		// Property Offset
		public IntTupel Offset { get; set; }
		/// Property Progress
		public float Progress
		{
			get { return progress_; }
		}
		// Property StartWithRandomFrame
		public bool StartWithRandomFrame { get; set; }
		// Property SpriteSheet
		public string SpriteSheet { get; set; }
		// Property Started
		public bool Started { get; set; }
		/// Property RunningTime
		public int RunningTime
		{
			get
			{
				return runningTime_;
			}
		}

		// Property ExpandY
		public int ExpandY { get; set; }
		/// Property CallbackInformation
		public object CallbackInformation { get; set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		public Animatable(int duration, int frameDuration, int numberFrames, int spriteId, string spriteSheet,
			bool blocking)
			: this(duration, frameDuration, numberFrames, spriteId, spriteSheet, blocking, false)
		{
		}
		/// <summary>
		/// Constructor.
		/// </summary>
		public Animatable(int duration, int frameDuration, int numberFrames, int spriteId, string spriteSheet,
			bool blocking, bool randomStartFrame)
			: this(duration, frameDuration, numberFrames, spriteId, spriteSheet, blocking, randomStartFrame, null)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public Animatable(int duration, int frameDuration, int numberFrames, int spriteId, string spriteSheet,
			bool blocking, bool randomStartFrame, dCallbackFunction f)
			: this(duration, frameDuration, numberFrames, spriteId, spriteSheet, blocking, randomStartFrame,
				f, false, null, 1, false)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public Animatable(int duration, int frameDuration, int numberFrames, int spriteId, string spriteSheet,
			bool blocking, bool randomStartFrame, dCallbackFunction f, bool bidir, IntTupel fdir,
			int floatAcceleration, bool floatRotated)
		{
			Duration = duration;
			FrameDuration = frameDuration;
			NumberOfFrames = numberFrames;
			this.spriteIndex_ = spriteId;
			SpriteSheet = spriteSheet;
			IsBlocking = blocking;
			StartWithRandomFrame = randomStartFrame;
			CallBackFunction = f;
			ExpandY = 0;

			BidirectionalFrameSequence = bidir;
			FloatVector = fdir;
			FloatAcceleration = floatAcceleration;
			FloatRotated = floatRotated;
			// FloatVector must be non-null when floatRotated is set.
			if (floatRotated)
				FloatAngle = FloatVector.GetAngleInRadians();

			Offset = new IntTupel(0, 0);

			Start();
		}

		/// <summary>
		/// Start time tracking.
		/// </summary>
		private void Start()
		{
			// Without game time or with the player off the playfield, times stay unset, so Started
			// stays false until Start(int) or Update is called later.
			if (GameState.GameTime != null)
			{
				if (PlayerState.PlayerOnPlayfield)
				{
					System.TimeSpan timeVal = GameState.GameTime.TotalGameTime;

					int roundedTotalMillis = (int)timeVal.TotalMilliseconds;
					Start(roundedTotalMillis);
				}
			}
		}

		/// <summary>
		/// Change the animation completely.
		/// </summary>
		public void Change(int duration, int frameDuration, int numberFrames, int spriteId, string spriteSheet,
			bool blocking)
		{
			Change(duration, frameDuration, numberFrames, spriteId, spriteSheet, blocking, null);
		}
		/// <summary>
		/// Change the animation completely.
		/// </summary>
		public void Change(int duration, int frameDuration, int numberFrames, int spriteId, string spriteSheet,
			bool blocking, dCallbackFunction f)
		{
			Duration = duration;
			this.FrameDuration = frameDuration;
			this.NumberOfFrames = numberFrames;
			this.spriteIndex_ = spriteId;
			this.SpriteSheet = spriteSheet;

			if (IsBlocking && !blocking)
				GameState.RemoveBlockingAnimation(this);

			this.IsBlocking = blocking;

			// A pending callback of the old animation fires before it is replaced, so callers
			// waiting on it are not left hanging.
			if (CallBackFunction != null && !callbackDone_)
				CallBackFunction(this);

			this.CallBackFunction = f;
			this.callbackDone_ = false;

			// The restart is deferred to the next Update so it starts with that update's time.
			changed_ = true;

			this.Offset.X = this.Offset.Y = 0;
			this.FloatVector = null;

			Start();
		}

		/// <summary>
		/// Disable callback fnuction and stop blocking. This avoids that the animation
		/// gets extended by something that is scheduled to play at end of life.
		/// </summary>
		public void DisableCallback()
		{
			GameState.RemoveBlockingAnimation(this);
			CallBackFunction = null;
		}

		/// <summary>
		/// Returns the current sprite to draw based on time.
		/// </summary>
		public int GetSprite()
		{
			return currentSpriteIndex_;
		}

		/// <summary>
		/// Start time tracking with given game time.
		/// </summary>
		public void Start(int time)
		{
			if (IsBlocking)
				GameState.AddBlockingAnimation(this);

			int startTimeOffset = 0;
			if (StartWithRandomFrame)
				// Start at a random whole frame of the sequence
				startTimeOffset = BpRandom.GetRandomInteger(1, NumberOfFrames) * FrameDuration;

			startTime_ = time - startTimeOffset;
			stopTime_ = time + Duration;

			Started = true;
		}

		/// <summary>
		/// Update the information with new time.
		/// </summary>
		public void Update(int time)
		{
			if (changed_)
			{
				// The animation is removed before Start re-adds it, so a blocking animation is not
				// listed twice.
				GameState.RemoveBlockingAnimation(this);
				Start(time);
				changed_ = false;
			}

			runningTime_ = time - startTime_;

			// Animation finished
			if (runningTime_ >= Duration && Duration > 0)
			{
				if (CallBackFunction != null)
				{
					callbackDone_ = true;
					CallBackFunction(this);
				}

				// If the callback called Change, the animation goes on with the new sequence
				// instead of finishing.
				if (changed_)
				{
					currentSpriteIndex_ = spriteIndex_;
					return;
				}

				if (IsBlocking)
					GameState.RemoveBlockingAnimation(this);

				currentSpriteIndex_ = -1;
				Finished = true;
				return;
			}

			// Progress info
			progress_ = (float)runningTime_ / (float)Duration;

			// Animate movement
			if (FloatVector != null)
			{
				if (FloatAcceleration != 1)
				{
					// An acceleration above 1 starts slowly and speeds up. Example: with a power
					// of 2, half way gives a quarter of the distance.
					double g = System.Math.Pow(Progress, FloatAcceleration);
					Offset.X = (int)(g * FloatVector.X);
					Offset.Y = (int)(g * FloatVector.Y);
				}
				else
				{
					Offset.X = (int)(Progress * FloatVector.X);
					Offset.Y = (int)(Progress * FloatVector.Y);
				}
			}

			// No frames means static picture
			if (FrameDuration == 0)
			{
				currentSpriteIndex_ = spriteIndex_;
				return;
			}

			currentSpriteIndex_ = getSpriteIndexAtCurrentRunningTime();
		}

		/// <summary>
		/// Returns the proper animation sprite depending on the running time.
		/// </summary>
		private int getSpriteIndexAtCurrentRunningTime()
		{
			if (!BidirectionalFrameSequence)
			{
				// Example: 4 frames of 100 ms at 650 ms gives frame 6 % 4 = 2.
				return spriteIndex_ + (runningTime_ / FrameDuration) % NumberOfFrames;
			}
			else
			{
				int raw = runningTime_ / FrameDuration;
				int setLength = BidirectionalFrameSequence ? System.Math.Max(1, 2 * NumberOfFrames - 2) : NumberOfFrames;
				int indexAtRunningtime = raw % setLength;

				if (indexAtRunningtime >= NumberOfFrames)
					indexAtRunningtime = 2 * NumberOfFrames - indexAtRunningtime - 2;

				return spriteIndex_ + indexAtRunningtime;
			}
		}
	}
}
