/*
 * Copies a settlement name list's display name, UI order and names, turning the name array into a
 * List.
 */
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(SettlementNameList))]
    public class CCSettlementNameList : CCSingleSOModel<SettlementNameList>
    {
        public string         displayName;
        public int            uiOrder;
        public string[] names;

        public override void LoadData()
        {
            obj.displayName = this.displayName;
            obj.uiOrder     = this.uiOrder;
            // names must be present, because ToList throws on a null array.
            obj.names       = this.names.ToList();
        }
    }
}
