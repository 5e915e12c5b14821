/*
 * Serializable data shapes: a song level with XP bounds, progress and song name, a collection of
 * levels with a global level, and a client id with a satellite.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

namespace WelsaRix
{
	[Serializable]
	public class SongLevel{
		public int level;
        public int prevXPLevel;
        public int nextXPLevel;
        public float completed;
		public int xp;
		public string song;
	}

	[Serializable]
	public class Collection{
		public int globalLevel;
		public List<SongLevel> levels;
	}

	[Serializable]
	public class Client{
		public string id;
		public string satellite;
	}

}
