/*
 * Loads the song catalog and keeps it in memory. InitSongData loads the local song saves, then
 * asks the web service for the song price and the categories, then downloads the published song
 * list as JSON. Categories are indexed by id, given a local favorites category and an FTUE
 * position, and then sorted. Songs are indexed by id, sorted by name and linked to the categories
 * that list them. Songs with an older or absent saved version get their bundle queued, and the
 * download callbacks record versions and cover flags in the song saves. The other lookups return
 * empty results until InitSongData has completed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelsaRix
{
    public class SongData : Manager
    {
        public enum SongType
        {
            Free,
            PayCoins,
            Vip
        };

        /// <summary>
        /// Set by the first Init call only, so Instance stays null until a SongData has been
        /// initialised.
        /// </summary>
        private static SongData s_instance;
        public DefaultSongCat defaultSongCat = new DefaultSongCat();
        private SongCategories _categories;
        /// <summary>
        /// Filled from the server categories plus the local favorites category; Dictionary.Add
        /// throws on a repeated id, so category ids must be unique and none may equal the favorites
        /// id.
        /// </summary>
        private Dictionary<string, SongCategory> _catById = new Dictionary<string, SongCategory>();
        /// <summary>
        /// Holds only the first SongInfo seen for each id; later duplicates are logged and dropped.
        /// </summary>
        private Dictionary<string, SongInfo> _songInfoById = new Dictionary<string, SongInfo>();
        /// <summary>
        /// The same SongInfo objects as _songInfoById, ordered by name after each deserialisation.
        /// </summary>
        private List<SongInfo> _sortedSongInfo = new List<SongInfo>();
        /// <summary>
        /// The raw parsed array, duplicates included; _DownloadAllUpdatedSongs walks this rather
        /// than the dictionary.
        /// </summary>
        private SongInfo[] _songInfos;

        /// <summary>
        /// Used both as the favorites category id and as its _catById key.
        /// </summary>
        public string CAROUSEL_CATEGORY_NAME_FAVORITES = "FAVORITES";
        public const string CATEGORY_ALL = "All";
        public const string COVER_BIG_SUFFIX = "_BC";
        public const string songDataFolderPath = "SongData/";
        public const string songBigCoversFolderPath = "SongBigCover/";

        private const string catalogFileName = "SongCatalog.json";
        private const string songInfoFile = "SongInfo.json";
        /// <summary>
        /// Set from the server string in InitSongData; it stays 0 until the price call succeeds.
        /// </summary>
        public int _price;

        public static SongData Instance
        {
            get { return s_instance; }
        }

        public SongData()
        {
        }

        public override void Init()
        {
            // A second SongData calling Init leaves the first instance in place.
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

        public List<SongInfo> SortedSongInfo
        {
            get { return _sortedSongInfo; }
        }

        public string DefaultCategory
        {
            get { return defaultSongCat.defaultCategory; }
        }

        public string DefaultSongID
        {
            get { return defaultSongCat.defaultSong; }
        }

        public List<SongCategory> SortedSongCategories
        {
            // Null until the categories have been received.
            get { return _categories != null ? _categories.data : null; }
        }

        public int Price
        {
            get { return _price; }
        }

        // Get Songs
        //--------
        public uPromise.Promise InitSongData(string basePath)
        {
            // Song saves are loaded first because _DownloadAllUpdatedSongs compares catalog
            // versions against them.
            DatasManager.Instance.LoadSongSave();
            defaultSongCat = new DefaultSongCat();

            return WSManager.Instance
                .SendGetSongPrice()
                .Then(price =>
                {
                    // A non-numeric price string makes Int32.Parse throw inside the promise chain,
                    // so the categories request is not sent.
                    _price = Int32.Parse(price);
                    return WSManager.Instance.SendGetCategories();
                })
                .Then(cats =>
                {
                    // Categories must be indexed before the song JSON arrives, because
                    // _DeserializeSongsData fills each song's catIds from them.
                    _ManageCategoriesData(cats);

                    uPromise.Deferred dmDefered = AppCoreManager.Instance.CreatePromise(20f, "songJson");
                    // The published list is stored locally as SongInfo.json and read back through
                    // DownloadContentManager once the download ends.
                    string url = basePath + "songs/published";

                    DownloadManager.Instance.Download(new DownloadFileData(url, songInfoFile, -1, songInfoFile, ContentType.Other,
                                                        (arg) =>
                                                        {
                                                            AppCoreManager appCoreManager = AppCoreManager.Instance;
                                                            DownloadStateData downloadStateData = arg as DownloadStateData;
                                                            if (downloadStateData.state == DownloadState.Error)
                                                            {
                                                                appCoreManager.RejectPromise(dmDefered);
                                                                return;
                                                            }

                                                            string json = DownloadContentManager.Instance.LoadResource(songInfoFile);

                                                            // An empty body or the literal JSON null both
                                                            // reject, so the chain fails instead of parsing an
                                                            // empty catalog.
                                                            if (string.IsNullOrEmpty(json) || json == "null")
                                                            {
                                                                appCoreManager.RejectPromise(dmDefered);
                                                                return;
                                                            }

                                                            // Parsing and queuing downloads run inside the
                                                            // resolve callback, so they happen only on a usable
                                                            // response.
                                                            appCoreManager.ResolvePromise(dmDefered, "songJson", () =>
                                                            {
                                                                _DeserializeSongsData(json);
                                                                _DownloadAllUpdatedSongs();
                                                            });
                                                        }));

                    return dmDefered.Promise;
                });

        }

        private void _ManageCategoriesData(RootSongCategories cats)
        {
            _categories = cats.rootCategories;

            AppCoreDatas.Instance.freeCategoryList.Clear();
            _catById.Clear();
            for (int i = 0, count = _categories.data.Count; i < count; ++i)
            {
                SongCategory cat = _categories.data[i];
                // Categories are added before the FTUE id is resolved; the FTUE id must be set
                // here before _ManageLocalCategories looks the category up.
                _catById.Add(cat.id, cat);
                // freeCategoryList is cleared and rebuilt on each call, so IsSongFree and
                // IsFreeCat reflect only the latest server data.
                if (cat.freeToPlay)
                    AppCoreDatas.Instance.freeCategoryList.Add(cat.id);
                if (cat.trackingId == AppCoreDatas.Instance.FTUE_CATEGORY_TRACKING_ID)
                    AppCoreDatas.Instance.FTUE_CATEGORY_ID = cat.id;
            }

            //add local categories like favorites...
            _ManageLocalCategories();

            // sort categories by pos
            _categories.data.Sort((c1, c2) => { return c1.pos.CompareTo(c2.pos); });
        }

        private void _DeserializeSongsData(string json)
        {
            Debug.Log("SongData: _DeserializeSongsData");

            //parse songInfos
            string jsonInfos = "{\"songInfos\":" + json + "}";
            SongInfos songInfos = JsonUtility.FromJson<SongInfos>(jsonInfos);
            _songInfos = songInfos.songInfos;

            //fill songInfoById and sortedSongInfo
            _songInfoById.Clear();
            // Both collections are cleared so a repeated call does not keep songs from an earlier
            // catalog.
            _sortedSongInfo.Clear();
            for (int i = 0, count = _songInfos.Length; i < count; ++i)
            {
                SongInfo songInfo = _songInfos[i];
                if (!_songInfoById.ContainsKey(songInfo.id) || _songInfoById.Count == 0)
                {
                    _songInfoById.Add(songInfo.id, songInfo);
                    _sortedSongInfo.Add(songInfo);
                }
                else
                {
                    Debug.LogWarning("Song ID : " + songInfo.id + " is already in the dictionary");
                }

            }

            _sortedSongInfo.Sort((s1, s2) =>
            {
                // string.Compare is culture-sensitive, so the name order follows the current
                // culture.
                return string.Compare(s1.name, s2.name);
            });
            Debug.Log("SongData: " + _sortedSongInfo.Count + " songs: " + string.Join(", ", _sortedSongInfo.ConvertAll(s => s.id + " (" + s.name + ")")));

            // Must follow the dictionary fill, since a favorite counts as dead when its id is not
            // in _songInfoById.
            _CleanFavoritesDeadSongs();
            // Must follow the dictionary fill as well, because it appends category ids to the
            // SongInfo objects stored there.
            _SetSongsCategories();
        }

        private void _CleanFavoritesDeadSongs()
        {
            var favcat = GetCategory(CAROUSEL_CATEGORY_NAME_FAVORITES);
            if (favcat == null)
                return;

            // Works on a copy so the list that favcat.songs points to is not edited while it is
            // being scanned.
            List<string> songsCopy = new List<string>(favcat.songs);
            for (int i = 0; i < songsCopy.Count; ++i)
            {
                var favsong = songsCopy[i];
                if (!_songInfoById.ContainsKey(favsong))
                {
                    // Stepping i back after RemoveAt rechecks the same index: for [a, x, b] with x
                    // unknown, x is removed at 1, i returns to 0, then 1 now reads b.
                    songsCopy.RemoveAt(i);
                    // Each dropped id is also removed on the server, one request per id.
                    WSManager.Instance.SendRemoveFavoriteObject(favsong);
                    --i;
                }
            }
            if (songsCopy.Count != favcat.songs.Count)
                favcat.songs = songsCopy;
        }

        private void _SetSongsCategories()
        {
            for (int i = 0, count = _categories.data.Count; i < count; ++i)
            {
                SongCategory cat = _categories.data[i];
                for (int j = 0, songCount = cat.songs.Count; j < songCount; ++j)
                {
                    String song = cat.songs[j];
                    SongInfo outSongInfo;
                    if (_songInfoById.TryGetValue(song, out outSongInfo))
                    {
                        // catIds collects every category listing the song; IsSongFree reads it.
                        outSongInfo.catIds.Add(cat.id);
                    }
                    else
                    {
                        Debug.LogWarning("SongData: can't find song infos for song id: " + song + " from cat: " + cat.name);
                    }
                }
            }
        }

        private void _ManageLocalCategories()
        {
            //add the favorite cat in first position
            SongCategory favcat = new SongCategory();
            favcat.id = CAROUSEL_CATEGORY_NAME_FAVORITES;
            favcat.name = Localization.LocalizationManager.Instance.GetLocalizedString(Localization.LocTerm.ios_45_label_1_Z);
            favcat.pos = -1f;
            // The category shares the favoriteSongIds list itself, so favorites added later appear
            // in it without a copy.
            favcat.songs = AppCoreDatas.Instance.favoriteSongIds;

            _categories.data.Insert(0, favcat);
            _catById.Add(favcat.id, favcat);

            //move the ftue cat
            if (UIManager.Instance.IsFTUECoverflowLimitedDone())
                RemoveFTUECategory();
            else
            {
                var cat = GetCategory(AppCoreDatas.Instance.FTUE_CATEGORY_ID);
                if (cat != null)
                    cat.pos = favcat.songs.Count > 0 ? -0.5f : 0.5f;
            }
        }

        public void UpdateLocalFavorite()
        {
            var favcat = GetCategory(CAROUSEL_CATEGORY_NAME_FAVORITES);
            if (favcat == null)
                return;

            // Relinks the category to the live favorites list, which _CleanFavoritesDeadSongs may
            // have replaced with a copy.
            favcat.songs = AppCoreDatas.Instance.favoriteSongIds;

            int catFavoriteIndex = _categories.data.IndexOf(favcat);
            if (catFavoriteIndex != -1)
            {
                _categories.data[catFavoriteIndex] = favcat;
            }
        }

        public bool RemoveFTUECategory()
        {
            // Returns false when the FTUE id is unknown or the category was already removed.
            var ftuecat = GetCategory(AppCoreDatas.Instance.FTUE_CATEGORY_ID);
            if (ftuecat != null)
            {
                _categories.data.Remove(ftuecat);
                _catById.Remove(ftuecat.id);
                return true;
            }
            return false;
        }

        private SongUpdateStatus _GetSongUpdateStatus(string songID, long latestVersion)
        {
            List<DatasManager.SongSave> songSaveList = DatasManager.Instance.songSaveContainer.songSaveList;
            for (int i = 0; i < songSaveList.Count; i++)
            {
                DatasManager.SongSave song = songSaveList[i];
                // Only the first save with a matching id is checked. A saved 3 against latest 5
                // gives Updated, an equal or higher saved version gives Same, and no save gives
                // New.
                if (song.IDSong == songID)
                {
                    if (song.version < latestVersion)
                        return SongUpdateStatus.Updated;
                    else
                        return SongUpdateStatus.Same;
                }
            }
            return SongUpdateStatus.New;
        }

        private bool _BigCoverIsOnDevice(string songID)
        {
            List<DatasManager.SongSave> songSaveList = DatasManager.Instance.songSaveContainer.songSaveList;
            DatasManager.SongSave songSave = songSaveList.Find(x => x.IDSong == songID);
            // A song with no save reports its cover as missing, so the cover gets downloaded.
            if (songSave != null) return songSave.bigCoverOnDevice;
            return false;
        }

        private void _DownloadAllUpdatedSongs()
        {
            DownloadManager dm = DownloadManager.Instance;
            for (int i = 0, count = _songInfos.Length; i < count; ++i)
            {
                SongInfo songInfo = _songInfos[i];
                SongUpdateStatus songUpdateStatus = _GetSongUpdateStatus(songInfo.id, songInfo.version);
                // Both New and Updated songs get their bundle downloaded again.
                if (songUpdateStatus != SongUpdateStatus.Same)
                    _DownloadSong(songInfo);

                // A cover is fetched when the song changed or the save has no cover flag, so a
                // lost cover is restored even for an unchanged song.
                if (songUpdateStatus != SongUpdateStatus.Same || !_BigCoverIsOnDevice(songInfo.id))
                    _DownloadSongBigCover(songInfo);
            }

            // Called after every song and cover has been queued.
            dm.BasicSongSort();
        }

        #region SONG
        private void _DownloadSong(SongInfo songInfo)
        {
            // Each bundle is fetched from the song's own base URL and stored under SongData/<id>.
            string url = songInfo.@base + "/bundle.zip";
            // The catalog version travels with the request so _OnDownload can store it in the song
            // save.
            DownloadManager.Instance.DownloadFileWithPriority(new DownloadFileData(url, songInfo.id, songInfo.version, songDataFolderPath + songInfo.id, ContentType.Song,
                                                                new EventManager.EventFunc(_OnDownload)));
        }

        private void _DownloadSong(string songId)
        {
            SongInfo songInfo = GetSong(songId);
            _DownloadSong(songInfo);
        }

        private void _OnDownload(object obj)
        {
            DownloadStateData downloadStateData = obj as DownloadStateData;

            // Any state other than End requests the same song again under its id.
            if (downloadStateData.state != DownloadState.End)
            {
                _DownloadSong(downloadStateData.Id);
            }
            else
            {
                EventManager.Instance.SendEvent(EventSignal.SongDownloaded, downloadStateData.Id);

                //add to song saves
                DatasManager.SongSave songSave = FindInSongSaveList(downloadStateData.Id);
                // For an existing save the version is raised and the song's avatar is downloaded
                // again.
                if (songSave != null)
                {
                    songSave.version = downloadStateData.version;
                    int avatarID = AvatarPlayerData.Instance.GetAvatarFromSongID(downloadStateData.Id);
                    AvatarPlayerData.Instance.DownloadAvatar(avatarID.ToString());
                    Debug.Log("SongData: song " + downloadStateData.Id + " was updated and its attached avatar " + avatarID + " downloaded again");
                }
                else
                {
                    DatasManager.SongSave newSongSave = new DatasManager.SongSave();
                    newSongSave.IDSong = downloadStateData.Id;
                    newSongSave.version = downloadStateData.version;
                    DatasManager.Instance.songSaveContainer.songSaveList.Add(newSongSave);
                }

                // Saves are persisted after each finished bundle, not once at the end.
                DatasManager.Instance.SaveSongDatas();
            }
        }
        #endregion

        #region BigCover
        private void _DownloadSongBigCover(string songId)
        {
            SongInfo songInfo = GetSong(songId);
            _DownloadSongBigCover(songInfo);
        }

        private void _DownloadSongBigCover(SongInfo songInfo)
        {
            // The cover URL uses the lower-cased id, e.g. base + "/assets/app/song1_cover.jpg" for
            // id "Song1".
            string url = songInfo.@base + "/assets/app/" + songInfo.id.ToLower() + "_cover.jpg";
            // The download id is the song id plus "_BC", e.g. "Song1_BC", saved as
            // SongBigCover/Song1_BC.jpg.
            DownloadManager.Instance.DownloadFileWithPriority(new DownloadFileData(url, GetBigCoverID(songInfo.id), songInfo.version, songBigCoversFolderPath + GetBigCoverID(songInfo.id) + ".jpg", ContentType.BigCover,
                                                                new EventManager.EventFunc(_OnBigCoverDownload)));
        }

        private void _OnBigCoverDownload(object obj)
        {
            DownloadStateData downloadStateData = obj as DownloadStateData;

            if (downloadStateData.state != DownloadState.End)
            {
                Debug.Log("SongData: " + downloadStateData.Id + " big cover dl retry");
                // On failure the song id is recovered from the cover id and the cover requested
                // again.
                _DownloadSongBigCover(GetSongIdByBigCoverID(downloadStateData.Id));
            }
            else
            {
                // The event and the save use the plain song id, not the "_BC" download id.
                String songId = GetSongIdByBigCoverID(downloadStateData.Id);

                EventManager.Instance.SendEvent(EventSignal.SongBigCoverDownloaded, songId);

                //add to song saves bigCoverOnDevice true
                DatasManager.SongSave songSave = FindInSongSaveList(songId);
                if (songSave != null)
                {
                    // A save created here has no version set. That is why _GetSongUpdateStatus compares
                    // against it as an old version.
                    songSave.bigCoverOnDevice = true;
                }
                else
                {
                    DatasManager.SongSave newSongSave = new DatasManager.SongSave();
                    newSongSave.IDSong = songId;
                    // A save made here records only the cover flag.
                    newSongSave.bigCoverOnDevice = true;
                    DatasManager.Instance.songSaveContainer.songSaveList.Add(newSongSave);
                }

                DatasManager.Instance.SaveSongDatas();
            }
        }
        #endregion

        public DatasManager.SongSave FindInSongSaveList(string songId)
        {
            // Returns null when no save has this id.
            return DatasManager.Instance.songSaveContainer.songSaveList.Find(x => x.IDSong == songId);
        }

        // Utils
        //-------
        public SongInfo GetSong(string songId)
        {
            // Null or empty ids return null without a dictionary lookup.
            if (string.IsNullOrEmpty(songId))
                return null;

            SongInfo songInfo;
            // TryGetValue leaves songInfo null for an unknown id.
            _songInfoById.TryGetValue(songId, out songInfo);
            return songInfo;
        }

        public int GetCoachCount(string songId)
        {
            SongInfo song = GetSong(songId);

            return song.coaches;
        }

        public SongType GetSongType(string songId)
        {
            // VIP players get PayCoins here, because IsSongFree returns false for them.
            if (IsSongFree(songId))
            {
                return SongType.Free;
            }
            else
            {
                return SongType.PayCoins;
            }
        }

        public bool IsSongFree(string songID)
        {
            // VIP is checked first, so for a VIP no category lookup happens.
            if (AppCoreDatas.Instance.IsPlayerVIP) return false;

            SongInfo songInfo = GetSong(songID);
            // An unknown song is treated as having no categories, so it is reported as not free.
            List<string> songCatIds = songInfo != null ? songInfo.catIds : new List<string>();
            List<string> freeCats = AppCoreDatas.Instance.freeCategoryList;

            if (songCatIds.Count == 0)
            {
                Debug.Log("SongID not found");
                return false;
            }

            if (string.IsNullOrEmpty(songID))
            {
                Debug.Log("SongID is empty");
                return false;
            }

            // Free when any category listing the song is in freeCategoryList, e.g. catIds [c2, c5]
            // with free list [c5] gives true.
            for (int s = 0; s < songCatIds.Count; s++)
            {
                for (int i = 0; i < freeCats.Count; i++)
                {
                    if (songCatIds[s] == freeCats[i])
                        return true;
                }
            }

            return false;
        }

        public string GetBigCoverID(String songId)
        {
            return songId + COVER_BIG_SUFFIX;
        }

        public string GetSongIdByBigCoverID(string bigCoverId)
        {
            // Cuts from the last "_BC" onward, so "Song1_BC" gives "Song1"; the id must contain
            // the suffix.
            return bigCoverId.Remove(bigCoverId.LastIndexOf(COVER_BIG_SUFFIX));
        }

        public string GetRandomSong()
        {
            // Picks from the song saves, so only songs with a local save can be returned.
            List<DatasManager.SongSave> songSaveList = DatasManager.Instance.songSaveContainer.songSaveList;
            if (songSaveList == null || songSaveList.Count == 0)
                return string.Empty;

            // UnityEngine.Random.Range with ints excludes the upper bound, so the index stays
            // within the list.
            var random = UnityEngine.Random.Range(0, songSaveList.Count);
            return songSaveList[random].IDSong;
        }

        public string GetSongCoverFileName(string songId)
        {
            // e.g. "Song1" gives SongData/Song1/song1_cover.jpg, inside the downloaded bundle
            // folder.
            return songDataFolderPath + songId + "/" + songId.ToLower() + "_cover.jpg";
        }

        public string GetSongBigCoverFileName(string songId)
        {
            return songBigCoversFolderPath + GetBigCoverID(songId) + ".jpg";
        }

        public string GetSongThumbFileName(string songId)
        {
            return songDataFolderPath + songId + "/" + songId.ToLower() + "_thumb@2x.jpg";
        }

        public string GetSongCoachImageFileName(string songId, int coachIndex)
        {
            return songDataFolderPath + songId + "/" + songId.ToLower() + "_coach_" + (coachIndex + 1) + "@2x.png";
        }

        public int GetHighestScoreForAllSong()
        {
            List<Highscore> highscores = AppCoreDatas.Instance.ListHighScore;
            // Starting at 0 means an empty list, or only scores of 0 or less, returns 0.
            int highestScore = 0;

            for (int i = 0; i < highscores.Count; i++)
            {
                if (highestScore < highscores[i].score)
                {
                    highestScore = highscores[i].score;
                }
            }

            return highestScore;
        }

        public int GetHighestScoreFromID(string songID)
        {
            Highscore highscore = GetHighestObjectScoreFromID(songID);
            if (highscore != null)
                return highscore.score;

            return 0;
        }

        public int GetHighestStarsFromID(string songID)
        {
            Highscore highscore = GetHighestObjectScoreFromID(songID);
            if (highscore != null)
                return GameRule.GetStarByScore(highscore.score);

            return 0;
        }

        public Highscore GetHighestObjectScoreFromID(string songID)
        {
            List<Highscore> listHighScore = AppCoreDatas.Instance.ListHighScore;
            // Returns the first entry whose song matches, in list order, or null when none does.
            for (int i = 0; i < listHighScore.Count; i++)
            {
                if (songID == listHighScore[i].song)
                {
                    return listHighScore[i];
                }
            }
            return null;
        }

        public float GetCategoryPosition(string catId)
        {
            // Unlike GetCategory, the indexer throws KeyNotFoundException for an unknown id.
            SongCategory category = _catById[catId];
            return category.pos;
        }

        public int GetCategoryIndexPosition(string catId)
        {
            SongCategory cat = _catById[catId];
            // The index is in the sorted list, found by reference.
            return _categories.data.FindIndex(c => c == cat);
        }

        public SongCategory GetCategory(string id)
        {
            SongCategory cat = null;
            // Returns null for an unknown id.
            _catById.TryGetValue(id, out cat);
            return cat;
        }

        public string GetAnyFreeSongCat()
        {
            List<string> freeCat = AppCoreDatas.Instance.freeCategoryList;
            for (int i = 0; i < freeCat.Count; i++)
            {
                string catID = freeCat[i];
                // Empty entries are skipped; string.Empty comes back when no free category exists.
                if (!string.IsNullOrEmpty(catID))
                    return catID;
            }

            return string.Empty;
        }

        public bool IsFreeCat(string catID)
        {
            List<string> freeCat = AppCoreDatas.Instance.freeCategoryList;
            for (int i = 0; i < freeCat.Count; i++)
            {
                string freecatID = freeCat[i];
                // Empty entries are skipped, so an empty catID never counts as free.
                if (!string.IsNullOrEmpty(freecatID))
                    if (catID == freecatID)
                        return true;
            }

            return false;
        }

        public bool IsFavoriteEmpty()
        {
            // Reads the live favorites list rather than the favorites category.
            return AppCoreDatas.Instance.favoriteSongIds.Count == 0;
        }

        public bool IsSongFavorite(string songID)
        {
            List<string> favoriteSongIds = AppCoreDatas.Instance.favoriteSongIds;
            for (int i = 0; i < favoriteSongIds.Count; i++)
            {
                if (favoriteSongIds[i] == songID)
                    return true;
            }
            return false;
        }
    }
}
