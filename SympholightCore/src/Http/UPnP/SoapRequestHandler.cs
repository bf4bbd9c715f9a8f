/*
 * Serves the UPnP key-value SOAP service: SoapRequestHandler checks the runtime type of the SOAP
 * body content and passes it to the matching method of a TransactionalKeyValueServiceHandler. A
 * missing envelope, body or content gets a UPnP error instead. PropertySubscription turns the keys
 * of a subscribe request into a map from key name to runtime property, and it owns a manual-reset
 * event. NotifyPropertyChanged sets that event, and WaitForPropertyChange blocks on it for up to
 * two seconds. The event stays set until ResetPropertyChangeEvent is called, so callers must reset
 * it after each wait.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using log4net;
using SympholightCore.Http.Core;
using SympholightCore.Http.Soap;
using System.Threading;
using System.Xml.Serialization;

namespace SympholightCore.Http.UPnP
{
	internal class PropertySubscription
	{
		/// <summary>
		/// Manual reset: once Set, every later WaitOne returns true at once until Reset is called.
		/// </summary>
		private readonly ManualResetEvent _propertyChangedEvent = new ManualResetEvent(false);
		private bool _isFirstRequest = true;

		public Guid Handle { get; } = Guid.NewGuid();
		public Dictionary<string, RuntimeProperty> SubscribedProperties { get; } = new Dictionary<string, RuntimeProperty>();

		private PropertySubscription() { }

		/// <summary>
		/// The setter can only clear the flag: assigning false clears it for good, and assigning
		/// true does nothing.
		/// </summary>
		public bool IsFirstRequest
		{
			get { return _isFirstRequest; }
			set { if (!value) _isFirstRequest = false; }
		}

		/// <summary>
		/// Compares by reference against the subscribed properties, and sets the event at most once
		/// per call; a property that is not subscribed is ignored.
		/// </summary>
		public void NotifyPropertyChanged(RuntimeProperty property)
		{
			foreach (var prop in SubscribedProperties.Values)
			{
				if (prop == property)
				{
					_propertyChangedEvent.Set();
					break;
				}
			}
		}

		/// <summary>
		/// Returns true if the event is set, including by a Set that happened before this call and
		/// was not reset, and false after 2000 ms without a signal.
		/// </summary>
		public bool WaitForPropertyChange()
		{
			return _propertyChangedEvent.WaitOne(2000);
		}

		public void ResetPropertyChangeEvent()
		{
			_propertyChangedEvent.Reset();
		}

		/// <summary>
		/// A single invalid key rejects the whole request with null. If the key set is missing, the
		/// result is an empty subscription. For example, "/&lt;guid&gt;/&lt;identifier&gt;" splits
		/// into "", the guid and the identifier.
		/// </summary>
		public static PropertySubscription Create(SoapSubscribeRequest request, RuntimeContent runtimeContent)
		{
			var subscription = new PropertySubscription();

			if (request.Keys?.KeySet?.Keys != null)
			{
				foreach (var key in request.Keys.KeySet.Keys)
				{
					if (String.IsNullOrEmpty(key.Name))
						return null;

					var names = key.Name.Split('/');

					// There should be an empty entry at index 0, then the file command argument name, and the property identifier.
					if (names.Length != 3)
						return null;

					// Argument name
					if (!Guid.TryParse(names[1], out var id))
						return null;

					// If no instance is found, the null-conditional makes property null, so the
					// key is rejected below.
					var contentObject = runtimeContent.GetInstance(id, true);
					var property = contentObject?.FindPropertyByIdentifier(names[2]);

					// This property cannot be located.
					if (property == null)
						return null;

					// Dictionary.Add throws ArgumentException if two keys in one request have the
					// same name.
					subscription.SubscribedProperties.Add(key.Name, property);
				}
			}

			return subscription;
		}
	}

	internal class SoapRequestHandler
	{
		private readonly TransactionalKeyValueServiceHandler _keyValueServiceHandler;
		private readonly UpnPServiceHandler _serviceHandler;

		public SoapRequestHandler(UpnPServiceHandler serviceHandler, RuntimeContent runtimeContent)
		{
			_serviceHandler = serviceHandler;
			// The key-value handler shares the same service handler and runtime content, and this
			// class holds no other state.
			_keyValueServiceHandler = new TransactionalKeyValueServiceHandler(serviceHandler, runtimeContent);

		}

		/// <summary>
		/// Content types not listed below fall through with no response written by this method.
		/// </summary>
		public void HandleRequest(HttpContext context, string soapAction, SoapEnvelope envelope)
		{
			if (envelope?.Body?.Content != null)
			{
				if (envelope.Body.Content is SoapSubscribeRequest)
				{
					_keyValueServiceHandler.HandleSubscribeRequest(context, (SoapSubscribeRequest)envelope.Body.Content);
				}
				else if (envelope.Body.Content is SoapUnsubscribeRequest)
				{
					_keyValueServiceHandler.HandleUnsubscribeRequest(context, (SoapUnsubscribeRequest)envelope.Body.Content);
				}
				else if (envelope.Body.Content is SoapGetSubscribedValuesRequest)
				{
					_keyValueServiceHandler.HandleGetSubscribedValuesRequest(context, (SoapGetSubscribedValuesRequest)envelope.Body.Content);
				}
				else if (envelope.Body.Content is SoapGetValuesRequest)
				{
					_keyValueServiceHandler.HandleGetValuesRequest(context, (SoapGetValuesRequest)envelope.Body.Content);
				}
				else if (envelope.Body.Content is SoapGetChangedValuesRequest)
				{
					_keyValueServiceHandler.HandleGetChangedValuesRequest(context, (SoapGetChangedValuesRequest)envelope.Body.Content);
				}
				else if (envelope.Body.Content is SoapSetValuesRequest)
				{
					_keyValueServiceHandler.HandleSetValuesRequest(context, (SoapSetValuesRequest)envelope.Body.Content);
				}
				else if (envelope.Body.Content is SoapGetKeyDescriptionRequest)
				{
					_keyValueServiceHandler.HandleKeyDescriptionRequest(context, (SoapGetKeyDescriptionRequest)envelope.Body.Content);
				}
			}
			else
			{
				_serviceHandler.SendUpnpError(context, 401, "Invalid Action");
			}
		}
	}
}
