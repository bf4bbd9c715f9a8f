/*
 * Holds the current PAM handler and buffers requests until a queueing handler is set, then hands
 * them over oldest first, ahead of any newer request.
 */
using System.Collections.Generic;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Logic.PamHandlers;

internal sealed class PamHandlerHost
{
	private PamHandler handler;

	private readonly Queue<PendingRequest> pendingRequests = new Queue<PendingRequest>();

	public PamHandler Handler => handler;

	public void SetHandler(PamHandler newHandler)
	{
		handler = newHandler;
	}

	public void Enqueue(PendingRequest request)
	{
		if (Handler is QueueingPamHandler queueingHandler)
		{
			while (pendingRequests.Count > 0)
			{
				queueingHandler.Enqueue(pendingRequests.Dequeue());
			}
			queueingHandler.Enqueue(request);
		}
		else
		{
			pendingRequests.Enqueue(request);
		}
	}

	/// <summary>
	/// Flushes the buffer the same way before starting the handler; with no handler set, requests
	/// stay buffered and nothing starts.
	/// </summary>
	public void Start()
	{
		if (Handler is QueueingPamHandler)
		{
			while (pendingRequests.Count > 0)
			{
				(handler as QueueingPamHandler).Enqueue(pendingRequests.Dequeue());
			}
		}
		handler?.Start();
	}

	internal void HandleResponse(RdmRequest request, RdmResponse response)
	{
		handler?.HandleResponse(request, response);
	}
}
