/*
 * Exception carrying a string result code alongside the usual message and optional inner
 * exception.
 */
using System;
using System.Runtime.Serialization;

namespace Elysium.K2.TransServer {
	class TransApiException : Exception {
		public String resultCode { get; set; }
		public TransApiException() { }
		public TransApiException(String message) : base(message) { }
		public TransApiException(String message, Exception inner) : base(message, inner) { }
		/// <summary>
		/// Passes an empty message, so only the inner exception describes the cause.
		/// </summary>
		public TransApiException(Exception inner) : base("", inner) { }
		protected TransApiException(
		  SerializationInfo info,
		  StreamingContext context) { }
	}
}
