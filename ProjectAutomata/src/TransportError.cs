/*
 * Pairs a transport error type asset with the object it concerns, gives value equality over both,
 * and lets the type asset create such errors.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public struct TransportError: System.IEquatable<TransportError>
    {
        public readonly TransportErrorType type;
        public readonly object context;
        public static readonly TransportError NONE;

        public TransportError(TransportErrorType type, object context)
        {
            this.type = type;
            this.context = context;
        }

        /// <summary>
        /// Relies on UnityEngine.Object's bool conversion, so NONE, whose type is null, is not an
        /// error.
        /// </summary>
        public static bool IsError(TransportError error)
        {
            return error.type;
        }

        public override int GetHashCode()
        {
            // The hash is the type's instance ID, XORed with the context's hash when there is a
            // context.
            int hash = type != null ? type.GetInstanceID() : 0;
            if (context != null)
            {
                hash = hash ^ context.GetHashCode();
            }
            return hash;
        }

        public override bool Equals(object obj)
        {
            return Equals((TransportError)obj);
        }

        public bool Equals(TransportError other)
        {
            // Context is compared by reference, so two equal but separate context objects do not
            // match.
            return type == other.type && context == other.context;
        }
    }

    [CreateAssetMenu()]
    public class TransportErrorType : ScriptableObject
    {
        [GameDataObjectProperty(typeof(NotificationSpecification))]
        public NotificationSpecification notification;

        public TransportError CreateError(object context)
        {
            return new TransportError(this, context);
        }
    }
}
