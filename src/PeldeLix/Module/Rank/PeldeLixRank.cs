/*
 * Holds one leaderboard entry (user id, user name, best score, rank position and page index),
 * filled from a JSON object or from plain values. The JSON constructor and Init(JSONObject) read
 * the same five keys and keep the source object so ToJSON can hand it back unchanged.
 */
using System;
using PeldeLix.Libs.JSON;
using PeldeLix.API.NET;

namespace PeldeLix.Module.Rank {
	public class PeldeLixRank : JSONBasedClass {
		public string userId {get; private set;}
		public string userName { get; private set; }
		public int score {get; private set;}
		public int position {get; private set;}
		public string pageIndex { get; private set; }

		/// <summary>
		/// Treats the integer score as fixed-point: with the default 3 digits, a score of 12345
		/// gives 12345 / 10^3 = 12.345.
		/// </summary>
		public double ScoreDouble(int nbDigits = 3) {
			return score / Math.Pow (10, nbDigits);
		}

		public PeldeLixRank () {}

		public PeldeLixRank(JSONObject json) : this (json ["user_id"].AsString, json ["username"].AsString, json ["best_score"].AsInt , json ["rank"].AsInt, json["page_index"].AsString) {
			this.json = json;
		}

		public PeldeLixRank(string userId, string userName, int score, int position, string pageIndex) {
			Init (userId, userName, score, position, pageIndex);	
		}

		private void Init(string userId, string userName, int score, int position, string pageIndex) {
			this.userId = userId;
			this.userName = userName;
			this.score = score;
			this.position = position;
			this.pageIndex = pageIndex;
		}

		/// <summary>
		/// The object the rank was built or restored from; null for a rank made from values.
		/// </summary>
		private JSONObject json;

		/// <summary>
		/// Fills an instance made with the empty constructor from JSON, keeping the object so
		/// ToJSON returns it afterwards.
		/// </summary>
		public void Init(JSONObject json) {
			this.json = json;
			Init (json ["user_id"].AsString, json ["username"].AsString, json ["best_score"].AsInt, json ["rank"].AsInt, json ["page_index"].AsString);
		}

		public JSONObject ToJSON () {
			return json;
		}

		public override string ToString () {
			return string.Format ("[PeldeLixRank: userId={0}, userName={1}, score={2}, position={3}, pageIndex={4}]", userId, userName, score, position, pageIndex);
		}
	}
}
