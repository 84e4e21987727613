/*
 * Title and description pair passed to QueryToolUI.ShowInfo for each queried object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
	[Serializable]
	public struct QueryInfo
	{
		public string title;
		public string description;
		
		public QueryInfo(string title, string description)
		{
			this.title = title;
			this.description = description;
		}
	}
}
