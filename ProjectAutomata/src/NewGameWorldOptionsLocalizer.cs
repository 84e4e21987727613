/*
 * Applies NewGameOptionsLocalizer to WorldOptionsUI objects, matched by exact type.
 */
namespace ProjectAutomata
{
    public class NewGameWorldOptionsLocalizer : NewGameOptionsLocalizer
    {
        public override bool CanLocalize(object obj)
        {
            return obj.GetType() == typeof(WorldOptionsUI);
        }
    }
}
