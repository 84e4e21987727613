/*
 * QueryParameter keeps a serialized name and a getter delegate and asks QueryToolUI for its
 * current value. StaticQueryParameter simply stores fixed name and value strings.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[System.Serializable, LocalizedType]
	public class QueryParameter : IQueryParameter
	{
		[FormerlySerializedAs("name")]
		public string _name;

		public string name
		{
			get
			{
				return _name;
			}
		}

		public QueryParameterValueGetter valueGetter;
		public string value
		{
			get
			{
				return QueryToolUI.instance.GetParameterValue(this); 
			}
		}
	}

	public class StaticQueryParameter : IQueryParameter
	{
		public string name { get; set; }
		public string value { get; set; }
	}
}
