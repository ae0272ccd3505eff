using System;

namespace AssemblyCSharp{
	/// <summary>
	/// One song of the catalogue: its chart, price, best result and endless-mode resume point.
	/// Stored by DatabaseHelper (keyed by songId, which the database sequence assigns).
	/// </summary>
	[Serializable]
	public class SongInfo{
		public const int TYPE_SCORE = 1;
		public const int TYPE_DIAMOND = 2;

		public long songId;
		public string songName;
		public int typeUnlock;
		public int scoreUnlock;
		public string json;
		public int bestScore;
		public int currentScore;
		public bool isUnlock;
		// score of one full pass of the chart: the measure for stars by score
		public int maxScore;
		// 0..3 stars, then crowns up to 7
		public int numberStarsReach;
		public string description;
		// -1 until the first endless pass stores its speed
		public float speed = -1f;
		public int scoreAtSpeed;
		public bool isPlayCustomSpeedMode;
		// stars or crowns reached in the round being played
		public int temporaryNumberStarsReach;

		public SongInfo(){
		}

		public SongInfo(long songId, string songName, int typeUnlock, int scoreUnlock, string json, int bestScore,
			bool isUnlock, int maxScore, int numberStarsReach, string description){
			this.songId = songId;
			this.songName = songName;
			this.typeUnlock = typeUnlock;
			this.scoreUnlock = scoreUnlock;
			this.json = json;
			this.bestScore = bestScore;
			this.isUnlock = isUnlock;
			this.maxScore = maxScore;
			this.numberStarsReach = numberStarsReach;
			this.description = description;
		}

		public void setCurrentScore(int score){
			currentScore = score;
		}

		public int getCurrentScore(){
			return currentScore;
		}

		/// <summary>
		/// A current score above the best becomes the new best; returns whether that happened.
		/// </summary>
		public bool resetBestScoreBaseCurrentScore(){
			if (currentScore > bestScore) {
				bestScore = currentScore;
				return true;
			}
			return false;
		}

		public bool isHaveMoreStars(){
			return temporaryNumberStarsReach > numberStarsReach;
		}

		/// <summary>
		/// Keeps the higher of the stored count and this round's count.
		/// </summary>
		public void swapStars(){
			numberStarsReach = Math.Max(numberStarsReach, temporaryNumberStarsReach);
		}

		public void setSpeedAndScore(float speed, int score){
			this.speed = speed;
			scoreAtSpeed = score;
		}

		/// <summary>
		/// Stars 0..3 for a score: one per third of maxScore, e.g. maxScore 300 gives 1 at 100,
		/// 2 at 200, 3 at 300 and above.
		/// </summary>
		public int getNumberStarCollectedBaseCurrentScore(int score){
			return Math.Min(3, score * 3 / maxScore);
		}
	}
}
