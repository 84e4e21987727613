/*
 * Copies a name list's display name, UI order, names and suffixes onto the target; each array is
 * copied into a new List, and a null array throws.
 */
using System.Collections.Generic;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(AiPlayerNameList))]
	public class CCAiPlayerNameList : CCSingleSOModel<AiPlayerNameList>
	{
		public string displayName;
		public int uiOrder;
		public string[] names;
		public string[] suffixes;

		public override void LoadData()
		{
			obj.displayName = displayName;
			obj.uiOrder = uiOrder;
			obj.names = new List<string>(names);
			obj.suffixes = new List<string>(suffixes);
		}
	}
}
