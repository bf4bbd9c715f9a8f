/*
 * Discovers mDNS services on every IPv4 adapter by multicasting PTR queries at intervals and
 * matching the answers. Start/StopDiscoveringService edit a map from service name to encoded
 * query. Every 10 seconds a timer copies that map and hands it to each per-adapter Listener, which
 * sends the queries and records the names to report. Each Listener's own thread receives and
 * parses packets and raises ServiceDiscovered for answers that name a queried service. Network
 * changes rebuild all listeners.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Torverex.Devices.Network;
using Heijden.DNS;

namespace Torverex.Devices.Interfaces.Protocols.MDns
{
	/// <summary>
	/// Immutable result of one match; Listen fills Protocol with the queried service name, ID with
	/// the host name and DeviceName with the service instance label.
	/// </summary>
	public sealed class MDnsServiceFoundEventArgs : EventArgs
	{
		#region Fields

		private readonly string mProtocol;
		private readonly string mId;
		private readonly IPAddress mDeviceAddress;
		private readonly string mDeviceName;

		#endregion

		#region Constructor

		internal MDnsServiceFoundEventArgs(string protocol, string id, IPAddress deviceAddress, string deviceName)
		{
			this.mProtocol = protocol;
			this.mId = id;
			this.mDeviceAddress = deviceAddress;
			this.mDeviceName = deviceName;
		}

		#endregion

		#region Properties

		public string Protocol => this.mProtocol;

		public string ID => this.mId;

		public IPAddress DeviceAddress => this.mDeviceAddress;

		public string DeviceName => this.mDeviceName;

		#endregion
	}

	public sealed class ServiceDiscovery : IDisposable
	{
		#region Private Fields

		private readonly Timer mStatusUpdateTimer;
		private readonly object mQueriesSync = new object();
		private readonly object mListenersSync = new object();
		private readonly Dictionary<string, byte[]> mQueries = new Dictionary<string, byte[]>();
		private readonly List<Listener> mListeners = new List<Listener>();
		private bool mDisposed;
		/// <summary>
		/// Listener threads invoke this field directly, so handlers run on a listener's receive
		/// thread.
		/// </summary>
		private EventHandler<MDnsServiceFoundEventArgs> serviceDiscoveredHandler;

		#endregion

		#region Constructor

		public ServiceDiscovery()
		{
			// Listeners must exist before the timer starts, because its first callback fires
			// immediately.
			this.Reset();

			// Subscribe to network info changes
			NetworkInfo.Changed += this.NetworkInfoChanged;

			this.mStatusUpdateTimer = new Timer(this.Update, null, TimeSpan.Zero, TimeSpan.FromSeconds(10));
		}

		#endregion

		#region Public Methods

		public void Dispose()
		{
			if (!this.mDisposed)
			{
				// Unsubscribing first keeps a network change from rebuilding listeners after they
				// are cleared below.
				NetworkInfo.Changed -= this.NetworkInfoChanged;

				this.mStatusUpdateTimer.Dispose();

				lock (this.mListenersSync)
				{
					foreach (var listener in this.mListeners)
					{
						// Each listener joins its receive thread, so Dispose blocks until every
						// thread has left its loop.
						listener.Dispose();
					}

					this.mListeners.Clear();
				}

				this.mDisposed = true;
			}
		}

		/// <summary>
		/// Lock-free accessors: each pass builds the combined or reduced delegate and stores it
		/// only if the field still holds what was read, otherwise it retries with the newer value,
		/// so concurrent subscribers are never lost.
		/// </summary>
		public event EventHandler<MDnsServiceFoundEventArgs> ServiceDiscovered
		{
			add
			{
				EventHandler<MDnsServiceFoundEventArgs> eventHandler2;
				var eventHandler1 = this.serviceDiscoveredHandler;
				do
				{
					eventHandler2 = eventHandler1;
					var eventHandler3 = (EventHandler<MDnsServiceFoundEventArgs>) Delegate.Combine(eventHandler2, value);
					eventHandler1 = Interlocked.CompareExchange(ref this.serviceDiscoveredHandler, eventHandler3, eventHandler2);
				}
				while (eventHandler1 != (object) eventHandler2);
			}
			remove
			{
				EventHandler<MDnsServiceFoundEventArgs> eventHandler2;
				var eventHandler1 = this.serviceDiscoveredHandler;
				do
				{
					eventHandler2 = eventHandler1;
					var eventHandler3 = (EventHandler<MDnsServiceFoundEventArgs>) Delegate.Remove(eventHandler2, value);
					eventHandler1 = Interlocked.CompareExchange(ref this.serviceDiscoveredHandler, eventHandler3, eventHandler2);
				}
				while (eventHandler1 != (object) eventHandler2);
			}
		}

		public void StartDiscoveringService(string service)
		{
			var request = new Request();
			// Asks for PTR records of the service in any class; the bytes are encoded before
			// taking the lock.
			request.AddQuestion(new Question(service, QType.PTR, QClass.ANY));

			lock (this.mQueriesSync)
			{
				// A repeated name keeps its first query, and a new name is first sent on the next
				// tick, up to 10 seconds later.
				if (!this.mQueries.ContainsKey(service))
				{
					this.mQueries.Add(service, request.Data);
				}
			}
		}

		public void StopDiscoveringService(string service)
		{
			lock (this.mQueriesSync)
			{
				this.mQueries.Remove(service);
			}
		}

		#endregion

		#region Private Methods

		private void NetworkInfoChanged(object sender, EventArgs e)
		{
			this.Reset();
		}

		private void Reset()
		{
			// Holding the list lock makes a running Update finish before the old listeners are
			// torn down.
			lock (this.mListenersSync)
			{
				foreach (var listener in this.mListeners)
				{
					listener.Dispose();
				}

				this.mListeners.Clear();

				foreach (var adapter in NetworkInfo.Adapters)
				{
					// Only IPv4 listeners are created, one per adapter with at least one IPv4
					// address; other adapters get none.
					if (adapter.Ipv4Addresses.Count > 0)
					{
						this.mListeners.Add(new Listener(this, adapter, AddressFamily.InterNetwork));
					}
				}
			}
		}

		private void Update(object state)
		{
			// Just data - copy now.
			Dictionary<string, byte[]> queryCopy;
			lock (this.mQueriesSync)
			{
				// The copy is sent outside the query lock, so the two locks are never held
				// together and StartDiscoveringService never waits on network sends.
				queryCopy = new Dictionary<string, byte[]>(this.mQueries);
			}

			lock (this.mListenersSync)
			{
				foreach (var listener in this.mListeners)
				{
					listener.Update(queryCopy);
				}
			}
		}

		#endregion

		#region Private Types

		/// <summary>
		/// One UDP socket per adapter, bound to the shared mDNS port and joined to the group on
		/// that adapter, with a dedicated thread that receives and parses replies.
		/// </summary>
		private sealed class Listener : IDisposable
		{
			#region Private Static Fields

			private static readonly IPAddress MulticastAddressV4 = IPAddress.Parse("224.0.0.251");
			private static readonly IPAddress MulticastAddressV6 = IPAddress.Parse("FF02::FB");

			#endregion

			#region Private Fields

			private readonly ServiceDiscovery mPackage;
			private readonly AddressFamily mAddressFamily;
			private readonly Thread mUpdateThread;
			/// <summary>
			/// Null when setup failed or after disposal; Listen treats null as the signal to stop.
			/// </summary>
			private UdpClient mUdpClient;

			// This will be modified concurrently
			private List<string> mKnownIds;
			private volatile bool mIsDisposed;

			#endregion

			#region Constructor

			public Listener(ServiceDiscovery parent, AdapterInfo adapter, AddressFamily addressFamily)
			{
				this.mPackage = parent;
				this.mAddressFamily = addressFamily;
				this.mKnownIds = new List<string>();

				try
				{
					this.mUdpClient = new UdpClient(addressFamily);

					if (addressFamily == AddressFamily.InterNetworkV6)
					{
						var socket = this.mUdpClient.Client;
						var interfaceIndex = adapter.NetworkInterface.GetIPProperties().GetIPv6Properties().Index;

						// Address reuse is set before Bind so each adapter's listener, and any
						// other mDNS responder, can share port 5353.
						this.mUdpClient.ExclusiveAddressUse = false;
						socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
						socket.Bind(new IPEndPoint(IPAddress.IPv6Any, 5353));

						socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership, new IPv6MulticastOption(MulticastAddressV6, interfaceIndex));
					}
					else
					{
						var socket = this.mUdpClient.Client;
						var interfaceIndex = adapter.NetworkInterface.GetIPProperties().GetIPv4Properties().Index;

						// The interface index must be in network byte order for this option; it
						// routes outgoing multicast through this adapter.
						socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.HostToNetworkOrder(interfaceIndex));

						this.mUdpClient.ExclusiveAddressUse = false;
						socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
						socket.Bind(new IPEndPoint(IPAddress.Any, 5353));

						socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(MulticastAddressV4, interfaceIndex));
					}
				}
				catch (Exception)
				{
					// Any setup failure leaves no socket; the thread below still starts but exits
					// on its first check.
					this.mUdpClient?.Close();
					this.mUdpClient = null;
				}

				this.mUpdateThread = new Thread(this.Listen) {Name = "MDNS " + adapter.Name };
				this.mUpdateThread.Start();
			}

			#endregion

			#region Public Methods

			public void Dispose()
			{
				this.Dispose(true);
			}

			private void Dispose(bool Disposing)
			{
				if (!this.mIsDisposed)
				{
					// The flag is set before closing, so when the blocked Receive throws, the loop
					// sees it and ends; Join then waits for that.
					this.mIsDisposed = true;

					try
					{
						this.mUdpClient?.Close();
					}
					catch (SocketException)
					{
						// Socket closed => no further rows copied => will be exit signal for the thread 
					}

					this.mUdpClient = null;

					this.mUpdateThread.Join();
				} // if not already disposed
			}

			public void Update(Dictionary<string, byte[]> queryCopy)
			{
				// Get client (may be nulled)
				var client = this.mUdpClient;
				// A new list replaces the reference instead of changing it, so Listen keeps a
				// consistent snapshot; ids update even without a socket.
				this.mKnownIds = queryCopy.Keys.ToList();

				try
				{
					if (client != null)
					{
						var ep = new IPEndPoint((this.mAddressFamily == AddressFamily.InterNetworkV6) ? MulticastAddressV6 : MulticastAddressV4,
							5353);

						// Every current query goes to the group on port 5353; a socket closed by
						// Dispose mid-send is swallowed below.
						foreach (var data in queryCopy.Values)
						{
							client.Send(data, data.Length, ep);
						}
					}
				}
				catch (Exception)
				{
					// Socket closed
				}
			}

			#endregion

			#region Private Methods

			private void Listen()
			{
				var anyAddress =
					new IPEndPoint((this.mAddressFamily == AddressFamily.InterNetworkV6) ? IPAddress.IPv6Any : IPAddress.Any, 0);

				while (!this.mIsDisposed)
				{
					// Without a socket there is nothing to receive
					var client = this.mUdpClient;
					if (client == null)
					{
						break;
					}

					try
					{
						var rawdata = client.Receive(ref anyAddress);
						var response = new Response(anyAddress, rawdata);
						// Takes the first PTR record's target minus its owner name: target
						// "Lamp._svc._tcp.local." with owner "_svc._tcp.local." leaves "Lamp." and
						// trims to "Lamp"; empty if no PTR.
						var serviceName =
						(
							from rr in response.RecordsPTR select rr.PTRDNAME.Replace(rr.RR.NAME, string.Empty).TrimEnd('.')
						).FirstOrDefault() ?? string.Empty;
						var hostName =
						(
							from answer in response.Answers where answer.RECORD is RecordSRV select ((RecordSRV) answer.RECORD).TARGET
						).FirstOrDefault() ?? anyAddress.Address.ToString();

						if (response.header.QR)
						{
							// Owner names of PTR records whose target also has an SRV record in
							// the packet; one name per such PTR, so a name can repeat and raise
							// several events.
							var ids =
							from record in response.RecordsPTR
							where (
								      from rr in response.RecordsRR where rr.NAME == record.PTRDNAME let srv = rr.RECORD as RecordSRV where srv != null select rr
							      ).Any()
							select record.RR.NAME;

							var knownIds = this.mKnownIds;
							foreach (var id in ids)
							{
								if (knownIds.Contains(id))
								{
									// Raised on this receive thread for each match; ".local" is
									// removed wherever it appears in the host name, which falls
									// back to the sender's IP text without an SRV answer.
									this.mPackage.serviceDiscoveredHandler?.Invoke(this.mPackage,
										new MDnsServiceFoundEventArgs(id, hostName.Replace(".local", string.Empty), anyAddress.Address, serviceName));
								}
							}
						}
					}
					catch (Exception ex)
					{
						// Errors, including the one from a socket closed by Dispose, are logged
						// and the loop rechecks its flag.
						Debug.WriteLine(ex);
					}
				}
			}

			#endregion
		}

		#endregion
	}
}
