/*
 * Holds one notification: its specification supplies the message and description, with an optional
 * target building, context object and icon.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class Notification
    {
        public NotificationSpecification specification;
        public Building target;
        public object context;
        public SVGImporter.SVGAsset icon;
        public bool wasDismissed;

        public Notification()
        {
        }

        public Notification(NotificationSpecification specification,
            Building target = null,
            object context = null)
        {
            this.specification = specification;
            this.target = target;
            this.context = context;
        }

        public string message => specification.message;

        /// <summary>
        /// Passes this notification to the specification, which builds the text.
        /// </summary>
        public string GetDescription()
        {
            return specification.GetDescription(this);
        }

        /// <summary>
        /// Drops all references but leaves wasDismissed unchanged.
        /// </summary>
        public void Clear()
        {
            specification = null;
            target = null;
            context = null;
            icon = null;
        }
    }
}
