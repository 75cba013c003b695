/*
 * Exception with no message of its own, plus the protected constructor that runtime serialization
 * uses to rebuild it, as the Serializable attribute expects.
 */
using System;
using System.Runtime.Serialization;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
	[Serializable]
	public class MaxConnectionsReachedException : Exception
	{
		public MaxConnectionsReachedException()
			: base()
		{ }

		protected MaxConnectionsReachedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}
}
