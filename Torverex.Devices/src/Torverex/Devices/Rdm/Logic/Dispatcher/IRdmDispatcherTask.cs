/*
 * A unit of dispatcher work that Process runs, given a token that can cancel it.
 */
using System.Threading;

namespace Torverex.Devices.Rdm.Logic.Dispatcher
{
	internal interface IRdmDispatcherTask
	{
		void Process(CancellationToken cancellationToken);
	}
}
