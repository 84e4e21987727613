/*
 * ContentLoader catches this exception type around a model's Validate and Construct calls. It logs
 * the file as invalid and skips it instead of aborting the whole load.
 */
using System;
using System.Runtime.Serialization;

using JetBrains.Annotations;

namespace ProjectAutomata {
    public class CCModelException : Exception {
        public CCModelException() { }

        protected CCModelException([NotNull] SerializationInfo info, StreamingContext context) : base(info, context) { }
        public CCModelException(string message) : base(message) { }

        public CCModelException(string message, Exception innerException) : base(message, innerException) { }
    }
}
