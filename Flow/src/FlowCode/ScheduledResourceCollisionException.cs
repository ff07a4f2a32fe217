/*
 * Exception that carries a message, an optional inner exception, a flag and a collision count;
 * only the two constructors taking those values set them, and the others leave them at false and
 * zero.
 */
using System;
using System.Runtime.Serialization;

namespace Flow.FlowCode {
	[Serializable]
	public class ScheduledResourceCollisionException : Exception {
		private readonly bool _allowed;
		private readonly int _count;

		public ScheduledResourceCollisionException() {
		}

		public ScheduledResourceCollisionException(string message)
			: base(message) {
		}

		public ScheduledResourceCollisionException(string message, Exception inner)
			: base(message, inner) {
		}

		protected ScheduledResourceCollisionException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

		/// <summary>
		/// Stores both values as given without a range check, so a negative count is kept.
		/// </summary>
		public ScheduledResourceCollisionException(string message, bool allowed, int collisionCount)
			: base(message) {
			_allowed = allowed;
			_count = collisionCount;
		}

		public ScheduledResourceCollisionException(string message, bool allowed, int collisionCount, Exception inner)
			: base(message, inner) {
			_allowed = allowed;
			_count = collisionCount;
		}

		/// <summary>
		/// Both properties only read the fields fixed at construction.
		/// </summary>
		public bool Allowed {
			get { return _allowed; }
		}

		public int CollisionCount {
			get { return _count; }
		}
	}
}
