/*
 * Exception that carries a ConnectionResult, so code catching it can read the connection outcome
 * behind the failure along with the usual message and inner exception.
 */
using System;
using System.Runtime.Serialization;
using vLauncher.Services.Interfaces;

namespace vLauncher.Models;

[Serializable]
class BackendUnreachableException : Exception
{
	public ConnectionResult ConnectionResult { get; init; }
	
	public BackendUnreachableException(ConnectionResult connectionResult)
	{
		ConnectionResult = connectionResult;
	}

	public BackendUnreachableException(string? message, ConnectionResult connectionResult) : base(message)
	{
		ConnectionResult = connectionResult;
	}

	public BackendUnreachableException(string? message, ConnectionResult connectionResult, Exception? innerException) : base(message, innerException)
	{
		ConnectionResult = connectionResult;
	}

	/// <summary>
	/// Deserialization constructor: it restores only the base Exception data, so ConnectionResult
	/// keeps its default value here.
	/// </summary>
	protected BackendUnreachableException(SerializationInfo info, StreamingContext context) : base(info, context)
	{
	}
}
