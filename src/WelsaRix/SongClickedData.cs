namespace WelsaRix
{
    /// <summary>The song the screen rests on, as navRest reports it (SongNavRest).</summary>
    public class SongClickedData
    {
        public string category;
        public string songID;

        public SongClickedData(string category, string songID)
        {
            this.category = category;
            this.songID = songID;
        }
    }
}
