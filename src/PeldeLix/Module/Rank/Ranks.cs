/*
 * Fetches leaderboard pages from the server and caches them in two layers, an in-memory dictionary
 * and the persistent DataCache, keyed by game id and rank type. A separate "-mine" key holds the
 * player's own rank for each type and game. SubGetRanks serves the first page from cache when a
 * non-empty list is cached; any request with a start index goes to the server, and each returned
 * page is appended to the cached list. Sending a score clears the three list caches for that game,
 * so the next read goes to the server.
 */
using PeldeLix.Libs.JSON;
using System;
using System.Collections.Generic;
using RSG;
using PeldeLix.API;
using System.Linq;
using PeldeLix.API.NET;
using PeldeLix.Module.Cache;
using PeldeLix.Tools.Extensions;

namespace PeldeLix.Module.Rank
{
	public static class Ranks
	{
		#region Settings
		/// <summary>
		/// Passed with CacheTimeUnit to DataCache as the lifetime of stored rank lists and own
		/// ranks; with these defaults, one day.
		/// </summary>
		public static long CacheDuration = 1;
		public static TIME_UNIT CacheTimeUnit = TIME_UNIT.Days;
		#endregion


		private static Dictionary<string, List<PeldeLixRank>> _dict;
		/// <summary>
		/// Created on first access, so the helpers below never see a null dictionary.
		/// </summary>
		private static Dictionary<string, List<PeldeLixRank>> dict {
			get {
				if (_dict == null)
					_dict = new Dictionary<string, List<PeldeLixRank>> ();
				return _dict;
			}
			set {
				_dict = value;
			}
		}

		private static string CacheKey = "PeldeLixRanksCacheKeyForGame";
		private static string GetCacheKeyForGame(PELDELIX_RANKTYPE type, int gameId) {
			// For gameId 5 and GLOBAL this gives "PeldeLixRanksCacheKeyForGame5-GLOBAL"; with the
			// default -1 the key holds "-1-" instead.
			return string.Concat (CacheKey, gameId.ToString(), "-",type);
		}

		/// <summary>
		/// Same key as GetCacheKeyForGame with "-mine" appended, so the player's own rank never
		/// collides with the list for that type and game.
		/// </summary>
		private static string GetMyCacheKeyForGame(PELDELIX_RANKTYPE type, int gameId) {
			return string.Concat (CacheKey, gameId.ToString (), "-", type, "-mine");
		}

		/// <summary>
		/// Removes the GLOBAL, FRIENDS and MIXED lists for the game from both layers; the own-rank
		/// entries under the "-mine" keys are not touched.
		/// </summary>
		public static void ClearCache(short gameId = -1) {
			DataCache.RemoveOne (GetCacheKeyForGame (PELDELIX_RANKTYPE.GLOBAL, gameId));
			dict.Remove (GetCacheKeyForGame (PELDELIX_RANKTYPE.GLOBAL, gameId));
			DataCache.RemoveOne (GetCacheKeyForGame (PELDELIX_RANKTYPE.FRIENDS, gameId));
			dict.Remove (GetCacheKeyForGame (PELDELIX_RANKTYPE.FRIENDS, gameId));
			DataCache.RemoveOne (GetCacheKeyForGame (PELDELIX_RANKTYPE.MIXED, gameId));
			dict.Remove (GetCacheKeyForGame (PELDELIX_RANKTYPE.MIXED, gameId));
		}

		private static void CacheList(List<PeldeLixRank> list, PELDELIX_RANKTYPE type, int gameId = -1) {
			//Save in RAM
			dict.Remove (GetCacheKeyForGame (type, gameId));
			// Remove comes first because Dictionary.Add throws on an existing key; the whole list,
			// however long, stays in memory.
			dict.Add (GetCacheKeyForGame (type, gameId), list);

			List<PeldeLixRank> toSave = new List<PeldeLixRank> ();
			// Only the first 30 entries are persisted, so after a restart a cached list can hold
			// fewer entries than were fetched before.
			for (int i = 0; i < 30 && i < list.Count; i++)
				toSave.Add (list [i]);
			
			DataCache.CacheList (toSave.ConvertAll<JSONBasedClass> (
				(PeldeLixRank o) => o
			), GetCacheKeyForGame (type, gameId), CacheDuration, CacheTimeUnit, false);
		}

		//Return 0 if there are no entries
		private static int GetLastPosition(PELDELIX_RANKTYPE type, int gameId = -1) {
			// Gives the position of the last cached entry, which SubGetRanks hands to RankResponse
			// with each fetched page; with no list or an empty list it is 0.
			string key = GetCacheKeyForGame (type, gameId);
			if (!dict.ContainsKey (key))
				return 0;
			if (dict [key].Count == 0)
				return 0;
			return dict [key].Last ().position;
		}

		/// <summary>
		/// Appends the page to the existing in-memory list object in place, or to a new list, then
		/// re-caches it, so memory grows with each page while the persisted copy stays capped at
		/// 30.
		/// </summary>
		private static void AddToList(List<PeldeLixRank> list, PELDELIX_RANKTYPE type, int gameId = -1) {
			string key = GetCacheKeyForGame (type, gameId);
			List<PeldeLixRank> toUpdate;
			if (dict.ContainsKey (key))
				toUpdate = dict [key];
			else
				toUpdate = new List<PeldeLixRank>();

			foreach(PeldeLixRank rank in list)
				toUpdate.Add (rank);

			CacheList (toUpdate, type, gameId);
		}

		/// <summary>
		/// A null rank is ignored, so an earlier cached own rank stays in place.
		/// </summary>
		private static void CacheMyRank(PeldeLixRank r, PELDELIX_RANKTYPE type, int gameId = -1) {
			if (r == null)
				return;
			string completeKey = GetMyCacheKeyForGame (type, gameId);
			List<PeldeLixRank> val = new List<PeldeLixRank> { r };

			dict.Remove (completeKey);
			dict.Add (completeKey, val);

			DataCache.CacheList (val.ConvertAll<JSONBasedClass> (
				(PeldeLixRank o) => o
			), completeKey, CacheDuration, CacheTimeUnit, false);
		}

		/// <summary>
		/// Checks memory first; on a miss it asks DataCache and, when that gives a non-null list,
		/// stores it in memory so later calls skip DataCache.
		/// </summary>
		private static List<PeldeLixRank> GetCachedRanks(PELDELIX_RANKTYPE type, int gameId = -1) {
			string key = GetCacheKeyForGame (type, gameId);
			if (dict.ContainsKey (key))
				return dict [key];

			List<PeldeLixRank> list = DataCache.GetList<PeldeLixRank> (key);
			if (list != null)
				dict.Add (key, list);
			return list;
		}

		/// <summary>
		/// Same two-layer lookup for the single own-rank entry; an empty in-memory list returns
		/// null without consulting DataCache.
		/// </summary>
		private static PeldeLixRank GetCachedMyRank(PELDELIX_RANKTYPE type, int gameId = -1) {
			string completeKey = GetMyCacheKeyForGame (type, gameId);
			if (dict.ContainsKey (completeKey)) {
				List<PeldeLixRank> val = dict [completeKey];
				if (val.Count > 0)
					return val [0];
			} else {
				List<PeldeLixRank> cache = DataCache.GetList<PeldeLixRank> (completeKey);
				if (cache != null && cache.Count > 0) {
					dict.Add (completeKey, cache);
					return cache [0];
				}
			}
			return null;
		}

		/// <summary>
		/// Posts the score with a timestamp and a key that Encryption.Encrypt derives from both;
		/// gameID is sent only when non-negative, so the default -1 leaves it out.
		/// </summary>
		public static IPromise<RankResponse> Send(int score, short gameID = -1) {
			JSONObject request = new JSONObject ();
			request.Add ("score", score);

			double timeStamp = DataCache.GetTimeStamp ();
			request.Add ("timestamp", timeStamp);

			request.Add ("scoreKey", Encryption.Encrypt (score, timeStamp));

			if (gameID >= 0)
				request.Add ("gameID", gameID);
			
			Promise<RankResponse> r = new Promise<RankResponse> ();
			Request.Post ("/score/send", request, true)
				.ThenInMainThread((APIResponse js) => {
					// Runs on the main thread after a successful post; the cached lists for this
					// game are dropped so the next read fetches them again.
					ClearCache (gameID);
					r.Resolve(new RankResponse(js, 0));
				}).Catch((Exception error) => {
					r.Reject(error);
				});
			return r;
		}

		public static IPromise<RankResponse> GetRanks(short gameId = -1, string startIndex = null) {
			return SubGetRanks("/score/get/ranks", PELDELIX_RANKTYPE.MIXED, gameId, startIndex);
		}

		public static IPromise<RankResponse> GetGlobalRanks(short gameID = -1, string startIndex = null) {
			return SubGetRanks ("/score/get/ranks/global", PELDELIX_RANKTYPE.GLOBAL, gameID, startIndex);
		}

		public static IPromise<RankResponse> GetFriendsRanks(short gameID = -1, string startIndex = null) {
			return SubGetRanks ("/score/get/ranks/friends", PELDELIX_RANKTYPE.FRIENDS, gameID, startIndex);
		}

		private static IPromise<RankResponse> SubGetRanks(string route, PELDELIX_RANKTYPE type, short gameID = -1, string startIndex = null) {
			Promise<RankResponse> r = new Promise<RankResponse> ();


			List<PeldeLixRank> ranksCached = GetCachedRanks (type, gameID);
			PeldeLixRank myRankCached = GetCachedMyRank (type, gameID);

			//Check if we have already have the top ranks. If yes, send it back to the callbacks
			//If not, continue
			if (startIndex == null && ranksCached != null && ranksCached.Count > 0) {
				// Only a first-page request (no startIndex) can be served from cache, returning
				// the cached list with the cached own rank, which may be null.
				r.Resolve (new RankResponse (ranksCached, myRankCached));
			} else {
				JSONObject request = new JSONObject ();
				if (gameID >= 0)
					request.Add ("gameID", gameID);
				if (startIndex != null)
					request.Add ("startIndex", startIndex);

				Request.Post (route, request, true)
					.Then((APIResponse js) => {
						// GetLastPosition is read before AddToList extends the list, so
						// RankResponse receives the position reached before this page is appended.
						RankResponse response = new RankResponse(js, GetLastPosition(type, gameID));
						AddToList(response.RankList, type, gameID);
						CacheMyRank(response.MyRank, type, gameID);
						r.Resolve(response);
					}).Catch((Exception error) => {
						r.Reject(error);
					});
			}
			return r;
		}

	}
}
