/*
 * Data holder for one end-of-song result: id, date text, ranking, song title and score, all set by
 * the constructor.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewDanceDatasEndSong
{
	public string date = "1";
	public int id;
	public int ranking;
	public string songTitle = string.Empty;
	public int score;

	public NewDanceDatasEndSong(int id, string date, int ranking, string songTitle, int score)
	{
		this.id = id;
		this.date = date;
		this.ranking = ranking;
		this.songTitle = songTitle;
		this.score = score;
	}
}
