/// <summary>
/// Plain data record of one past song result: id, date string, ranking, song title and score, each
/// set by the constructor.
/// </summary>
public class JsonLastMusicScore
{
    public int id;
    public string date = "1";
    public int ranking;
    public string songTitle = string.Empty;
    public int score;

    public JsonLastMusicScore(int id, string date, int ranking, string songTitle, int score)
    {
        this.id = id;
        this.date = date;
        this.ranking = ranking;
        this.songTitle = songTitle;
        this.score = score;
    }
}
