using UnityEngine;

namespace WelsaRix
{
	/// <summary>The scoring rule: one star for each 2000 points, at most five.</summary>
	public static class GameRule
	{
		private const int ScoreTransformStar = 2000;
		private const int MaxStar = 5;

		public static int GetScoreTransformStar()
		{
			return ScoreTransformStar;
		}

		public static int GetMaxStar()
		{
			return MaxStar;
		}

		public static int GetStarByScore(int score)
		{
			return Mathf.Clamp(score / ScoreTransformStar, 0, MaxStar);
		}
	}
}
