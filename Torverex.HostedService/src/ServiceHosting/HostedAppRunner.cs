/*
 * Adapts an AppRunner to ServiceBase: every control request is accepted, and Run hands its
 * arguments to the wrapped runner, passing itself as host.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ServiceHosting
{
internal sealed class HostedAppRunner : ServiceBase
{
	#region Fields
	private readonly AppRunner _service;
	#endregion

	#region Constructor
	public HostedAppRunner([DisallowNull] AppRunner service)
	{
		_service = service ?? throw new ArgumentNullException(nameof(service));
	}
	#endregion

	#region Public methods
	public bool ValidateRequest(ConnectionInfo connection, int command, uint argument)
	{
		return true;
	}

	public void Run(string[] args)
	{
		_service?.Run(this, args, true);
	}
	#endregion
}
}
