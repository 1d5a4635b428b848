/*
 * Turns a rank API answer into a list of ranks, the caller's own rank and the page index of the
 * last entry. It can also wrap an already built list the same way.
 */
using PeldeLix.API;
using PeldeLix.API.NET;
using PeldeLix.Libs.JSON;
using RSG;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace PeldeLix.Module.Rank
{
	public class RankResponse : APIResponse
	{
		public List<PeldeLixRank> RankList { private set; get; }
		public PeldeLixRank MyRank { private set; get; }
		public string LastPageIndex { private set; get; }

		public RankResponse(APIResponse response, int numberInCache) : base(response.JSON)
		{
			RankList = new List<PeldeLixRank>();
			MyRank = null;

			if (!IsSuccess)
				return;

			JSONObject json = this.Data;

			if (json["my_rank"].AsObject != null)
				MyRank = new PeldeLixRank(json["my_rank"].AsObject);

			JSONArray ranks = json["ranks"].AsArray;


			// Positions continue from the ranks already held: with numberInCache 20, the first
			// item gets rank 21. The value is written into the response's own JSON item.
			for (int i = 0; i < ranks.Count; i++)
			{
				JSONObject item = ranks[i].AsObject;
				item.Add("rank", numberInCache + i + 1);
				RankList.Add(new PeldeLixRank(item));
			}

			// An empty page leaves LastPageIndex null.
			if (RankList.Count == 0)
				return;

			this.LastPageIndex = RankList.Last().pageIndex;

		}

		public RankResponse(List<PeldeLixRank> list, PeldeLixRank mine = null)
		{
			this.RankList = list;
			this.MyRank = mine;

			if (this.RankList == null || this.RankList.Count == 0)
				return;

			this.LastPageIndex = this.RankList.Last().pageIndex;
		}


	}
}
