/*
 * Asset that names a notification category, created from the editor's asset menu.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Notification Category Specification",
        menuName = "Project Automata/Notification Category Specification")]
    public class NotificationCategorySpecification : ScriptableObject
    {
        public string categoryName;
    }
}
