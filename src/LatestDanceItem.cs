/*
 * One row in the latest dances list, filling date, song title, ranking and formatted score text
 * from plain values.
 */
using Localization;
using UnityEngine;
using UnityEngine.UI;

public class LatestDanceItem : MonoBehaviour
{
    public Text date;
    public Text songTitle;
    public LocalizedText ranking;
    public Text score;

    public void SetValues(string dateText, string songTitleText, int rankingValue, int scoreValue)
    {
        date.text = dateText;
        songTitle.text = songTitleText;
        if (ranking != null)
        {
            // The ranking label is optional, and a ranking of zero or less shows blank.
            ranking.SetText((rankingValue > 0) ? rankingValue.ToString() : string.Empty);
        }
        score.text = Utils.StringProcessor.FormatScore(scoreValue);
    }
}
