/*
 * Serializable data holders for song categories, song details and a default category and song,
 * with no behaviour beyond SongCategory equality by id.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


namespace WelsaRix
{
    [Serializable]
    public class SongCategory : IEquatable<SongCategory>
    {
        public string id;
        public float pos;
        public List<string> songs;
        public string name;
        public bool freeToPlay;
        public string trackingId;

        public bool Equals(SongCategory other)
        {
            // Two categories are equal when their ids match, whatever their songs, name or
            // position.
            return id == other.id;
        }
    }

    [Serializable]
    public class SongCategories
    {
        public List<SongCategory> data;
    }
    [Serializable]
    public class RootSongCategories
    {
        /// <summary>
        /// Wraps the list one level deeper, so the categories sit under rootCategories.data.
        /// </summary>
        public SongCategories rootCategories;
    }

    [Serializable]
    public class SongInfo
    {
        public string id;
        public int duration;
        public string artist;
        public int[] avatars;
        public string[] credits;
        public int coaches;
        public long version;
        public string name;
        public string @base;
        public string app_avatars;
        public List<string> catIds;

        /// <summary>
        /// Each new SongInfo starts as Never_Played unless the value is set otherwise.
        /// </summary>
        public FilterValueType filterValue = FilterValueType.Never_Played;
    }

    [Serializable]
    public class SongInfos
    {
        public SongInfo[] songInfos;
    }

    public class DefaultSongCat
    {
        /// <summary>
        /// Both fields start empty rather than null.
        /// </summary>
        public string defaultCategory = string.Empty;
        public string defaultSong = string.Empty;
    }
}
