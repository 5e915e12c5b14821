namespace WelsaRix
{
    /// <summary>
    /// What the native scorer reports for one move (blittable, filled by jdScoring's scoreMove):
    /// rawScore and energyFactor from 0 to 1, rating from 0 (missed) to 4 (perfect).
    /// </summary>
    public struct ScoreResult
    {
        public float rawScore;
        public float energyAmount;
        public float energyFactor;
        public int rating;
    }
}
