/*
 * Groups notifications under a category specification. Equality and hashing use that
 * specification's instance ID, so categories sharing a specification act as the same dictionary or
 * set key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class NotificationCategory : IEquatable<NotificationCategory>
    {
        public NotificationCategorySpecification specification;
        public List<Notification> notifications = new List<Notification>();

        public override bool Equals(object obj)
        {
            return obj is NotificationCategory category && Equals(category);
        }

        /// <summary>
        /// A null specification on either side gives false, even when an instance is compared with
        /// itself.
        /// </summary>
        public bool Equals(NotificationCategory other)
        {
            return other != null && specification != null && other.specification != null &&
                   (specification.GetInstanceID()) == (other.specification.GetInstanceID());
        }

        public override int GetHashCode()
        {
            return specification?.GetInstanceID() ?? 0;
        }
    }
}
