namespace WelsaRix
{
    /// <summary>
    /// One motion sample handed to the native scorer (blittable): its time in seconds and the
    /// acceleration in g.
    /// </summary>
    public struct BufferedMove
    {
        public double time;
        public float x;
        public float y;
        public float z;
    }
}
