/*
 * Copies highlight width and value onto a HighlightedObject. They default to 6 and 50 when the
 * definition leaves them out.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(HighlightedObject))]
    public class CCCHighligthedObject : ContentCreationComponentModel<HighlightedObject>
    {
        public int highlightWidth = 6;
        public int highlightValue = 50;
        protected override void _LoadData(HighlightedObject component)
        {
            component.highlightWidth = highlightWidth;
            component.highlightValue = highlightValue;
        }
    }
}
