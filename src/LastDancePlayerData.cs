/*
 * Records the player's recent dances for display. Each finished song becomes an entry with a short
 * localized date, pushed to the front of the save data's list of recent dances, trimmed to the
 * five newest and written out through DatasManager. The first instance to be initialised becomes
 * the shared Instance.
 */
using System;
using UnityEngine;
using WelsaRix;

/// <summary>
/// Handle save score of last song played
/// </summary>
[System.Serializable]
public class LastDancePlayed
{
	public int id;
    public string date;
    public int ranking;
    public string songTitle;
    public int score;
}

public class LastDancePlayerData : Manager
{
    private const int numberCharDelimitedDay = 3;
    private const int numberLastDanceSaved = 5;
    private static LastDancePlayerData s_instance;
    public static LastDancePlayerData Instance
    {
        get { return s_instance; }
    }

    public override void Init()
    {
        if (s_instance != null)
            return;

        s_instance = this;
    }

    public override void OnDelete()
    {
        // The app's objects are gone; the next start makes its own.
        if (s_instance == this)
            s_instance = null;
    }


    public void SaveScoreAtEndSong(int id, int ranking, string songTitle, int score)
    {
		WriteIntoJSONLastDance(id, ranking, songTitle, score);
    }   


	public void WriteIntoJSONLastDance(int id, int ranking, string songTitle, int score)
	{        
		var jsonRecords = DatasManager.Instance.playerSaveJson.lastDancesPlayed;
        
		LastDancePlayed lastDance = new LastDancePlayed();
		lastDance.id = id;
		lastDance.ranking = ranking;
		lastDance.songTitle = songTitle;
		lastDance.score = score;
        lastDance.date = ParsingDateForCard();
        // The newest entry goes first. When this insert makes the list six long, the last (oldest)
        // entry is dropped, so a list that held five before the call still holds five.
        jsonRecords.Insert(0,lastDance);
        if (jsonRecords.Count == numberLastDanceSaved+1)
        {
            jsonRecords.RemoveAt(jsonRecords.Count - 1);
        }
		DatasManager.Instance.playerSaveJson.lastDancesPlayed = jsonRecords;
		DatasManager.Instance.SavePlayerInfo();
	}
    /// <summary>
    /// Builds the card date from the current local time in the localization culture: the day name
    /// cut to its first three characters, the day number, the full month name, then the hour and a
    /// two-digit minute. In an English culture, Tuesday 5 March at 9:07 gives "Tue 5 March 9:07".
    /// </summary>
    private string ParsingDateForCard()
    {
        System.Globalization.CultureInfo currentCulture = Localization.LocalizationManager.Instance.GetCurrentCulture();
        System.DateTime dateTimeNow = System.DateTime.Now;
        string dayName = currentCulture.DateTimeFormat.GetDayName(dateTimeNow.DayOfWeek);
        int dayNumber = dateTimeNow.Day;
        int hourNumber = dateTimeNow.Hour;
        int minuteNumber = dateTimeNow.Minute;
        string monthName = currentCulture.DateTimeFormat.GetMonthName(dateTimeNow.Month);
        return dayName.Substring(0, numberCharDelimitedDay) + " " + dayNumber + " " + monthName + " " + hourNumber + ":" + minuteNumber.ToString("00");
    }
}
