/*
 * Serves a key/value SOAP service over runtime content properties. Each key has the form class
 * name / object Guid / property identifier, and incoming keys are split on '/' to find the object
 * and the property. Content events feed the shared state: property changes stamp a UTC time into
 * _lastPropertyChangeDate and wake subscriptions, while cleanup and content reset or removal clear
 * that map and the set counters. Subscribe returns a handle. Get subscribed values with that
 * handle answers at once when something changed and otherwise blocks until a subscription change
 * or a timeout. Get changed values compares stored change times with a client timestamp, and set
 * values can be ordered per client by set counters.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.Contracts.Internal.Common;
using SympholightCore.Http.Core;
using SympholightCore.Http.Soap;

#endregion

namespace SympholightCore.Http.UPnP
{
	internal class TransactionalKeyValueServiceHandler
	{
		#region Data-Members

		private readonly RuntimeContent _runtimeContent;
		private readonly UpnPServiceHandler _serviceHandler;

		/// <summary>
		/// Holds the UTC time of the latest change per property. Every read and write locks on the
		/// dictionary itself because it is shared between event callbacks and request handlers.
		/// Properties with no change since the last cleanup have no entry and are never reported as
		/// changed.
		/// </summary>
		private readonly Dictionary<RuntimeProperty, DateTime>
			_lastPropertyChangeDate = new Dictionary<RuntimeProperty, DateTime>();

		/// <summary>
		/// Keyed by subscription handle. It is concurrent because requests add and remove entries
		/// while the property changed handler enumerates the values.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, PropertySubscription>
			_subscriptions = new ConcurrentDictionary<Guid, PropertySubscription>();

		/// <summary>
		/// Stores the highest SetCount accepted per object, property and client identifier. A set
		/// whose count is not above the stored one is rejected. The dictionary is locked on itself
		/// wherever it is used.
		/// </summary>
		private readonly Dictionary<SetCounterDictKey, int> _setCounterDict =
			new Dictionary<SetCounterDictKey, int>();

		#endregion

		#region Constructors

		public TransactionalKeyValueServiceHandler(
			UpnPServiceHandler serviceHandler, RuntimeContent runtimeContent)
		{
			this._serviceHandler = serviceHandler;
			this._runtimeContent = runtimeContent;
			// The handler attaches here, so no change times exist for changes made before it was
			// constructed.
			this._runtimeContent.PropertyChanged += this.HandleContentPropertyChanged;
			this._runtimeContent.CleanupFinished +=
				this.HandleRuntimeContentCleanupFinished;
			this._runtimeContent.ContentChanged +=
				this.HandleRuntimeContentContentChanged;
		}

		#endregion

		#region Methods

		public void HandleSubscribeRequest(
			HttpContext context, SoapSubscribeRequest request)
		{
			var subscription = PropertySubscription.Create(request,
			                                               this._runtimeContent);
			// A null subscription from Create means the request could not be turned into a
			// subscription, and the client gets UPnP error 402.
			if (subscription == null)
			{
				this._serviceHandler.SendUpnpError(context, 402, "Invalid Args");
				return;
			}

			// The update delegate returns the new subscription, so an existing entry with the same
			// handle is replaced rather than kept.
			this._subscriptions.AddOrUpdate(subscription.Handle, subscription,
			                                (k, v) => { return subscription; });

			var response = new SoapSubscribeResponse()
				{ Handle = subscription.Handle.ToString() };
			this._serviceHandler.SendSoapMessage(context, response.ToEnvelope());
		}

		public void HandleUnsubscribeRequest(
			HttpContext context, SoapUnsubscribeRequest request)
		{
			Guid handle;
			// The handle must be present, must parse as a Guid and must be registered; otherwise
			// the client gets 402 and nothing is removed.
			if (request.Handle == null ||
			    !Guid.TryParse(request.Handle, out handle) ||
			    !this._subscriptions.ContainsKey(handle))
			{
				this._serviceHandler.SendUpnpError(context, 402, "Invalid Args");
				return;
			}

			PropertySubscription subscription;
			this._subscriptions.TryRemove(handle, out subscription);

			var response = new SoapUnsubscribeResponse();
			this._serviceHandler.SendSoapMessage(context, response.ToEnvelope());
		}

		public void HandleGetSubscribedValuesRequest(
			HttpContext context, SoapGetSubscribedValuesRequest request)
		{
			var queue = new List<RuntimeProperty>();
			Guid handle;
			PropertySubscription subscription;
			// Both the handle and the client timestamp are required.
			if (request.Handle == null || request.Timestamp == null ||
			    !Guid.TryParse(request.Handle, out handle) ||
			    !this._subscriptions.TryGetValue(handle, out subscription))
			{
				this._serviceHandler.SendUpnpError(context, 402, "Invalid Args");
				return;
			}

			DateTime timestamp;
			// The timestamp must be in round-trip "o" format. A null or otherwise formatted value
			// fails TryParseExact and yields 402.
			if (!DateTime.TryParseExact(
				request.Timestamp, "o", CultureInfo.InvariantCulture,
				DateTimeStyles.None, out timestamp))
			{
				this._serviceHandler.SendUpnpError(context, 402, "Invalid Args");
				return;
			}

			// A value parsed as Local kind, from an explicit offset, is turned back into UTC so it
			// compares correctly with the UtcNow times stored by the change handler.
			if (timestamp.Kind == DateTimeKind.Local)
			{
				timestamp = timestamp.ToUniversalTime();
			}

			// The response timestamp is taken before the scan. A change recorded while this
			// response is being built therefore has a later time and still matches a later request
			// that sends this value back.
			var utcNow = DateTime.UtcNow.ToString("o");
			DateTime changeTimestamp;
			// The first request on a subscription returns every subscribed property regardless of
			// the timestamp, as a full snapshot. ResetPropertyChangeEvent runs after the snapshot
			// is collected, so the wait below is tied to changes seen after it.
			if (subscription.IsFirstRequest)
			{
				subscription.IsFirstRequest = false;
				queue.AddRange(subscription.SubscribedProperties.Values);
				subscription.ResetPropertyChangeEvent();
			}
			else
			{
				// On later requests the comparison is >=, so a change stamped exactly at the
				// client timestamp is included here, whereas HandleGetChangedValuesRequest uses >
				// and would skip it.
				lock (this._lastPropertyChangeDate)
				{
					foreach (var pair in
					         subscription.SubscribedProperties.Values)
					{
						if (this._lastPropertyChangeDate.TryGetValue(
							pair, out changeTimestamp) &&
						    changeTimestamp >= timestamp)
						{
							queue.Add(pair);
						}
					}

					subscription.ResetPropertyChangeEvent();
				}
			}

			// If anything qualifies, the answer is sent immediately. Otherwise the request falls
			// through to WaitForPropertyChange and is held open.
			if (queue.Count > 0)
			{
				var response = new SoapGetSubscribedValuesResponse()
				{
					Timestamp = utcNow,
					Values = new KeyValuesRoot()
					{
						KeyValues = new KeyValuesElement()
						{
							KeyValue = new KeyValueElement[queue.Count]
						}
					}
				};

				for (var i = 0; i < queue.Count; i++)
				{
					var property = queue[i];
					response.Values.KeyValues.KeyValue[i] =
						new KeyValueElement()
						{
							Name =
								String.Format("{0}/{1}/{2}",
								              property.OwnerObject.Type
								                      .ContentClass.DisplayName,
								              property.OwnerObject.ID,
								              property.Description.Identifier),
							Value = new[]
							{
								new KeyValueEntry()
								{
									// Each key carries exactly one entry at index 0, and a null
									// text value is sent as an empty string.
									Index = 0,
									Value =
										property.GetTextValue() ??
										String.Empty
								}
							}
						};
				}

				this._serviceHandler.SendSoapMessage(
					context, response.ToEnvelope());
				return;
			}

			var result = subscription.WaitForPropertyChange();
			// The timestamp is refreshed after the wait so it reflects the moment the answer is
			// built.
			utcNow = DateTime.UtcNow.ToString("o");
			// When the wait returns false, the queue stays empty and the client receives only a
			// new timestamp with zero values.
			if (result)
			{
				// HandleContentPropertyChanged stores the change time before notifying
				// subscriptions. The property that ended the wait is therefore already in
				// _lastPropertyChangeDate when this rescan runs.
				lock (this._lastPropertyChangeDate)
				{
					foreach (var pair in
					         subscription.SubscribedProperties.Values)
					{
						if (this._lastPropertyChangeDate.TryGetValue(
							    pair, out changeTimestamp) &&
						    changeTimestamp >= timestamp)
						{
							queue.Add(pair);
						}
					}

					subscription.ResetPropertyChangeEvent();
				}
			}

			{
				var response = new SoapGetSubscribedValuesResponse()
				{
					Timestamp = utcNow,
					Values = new KeyValuesRoot()
					{
						KeyValues = new KeyValuesElement()
						{
							KeyValue = new KeyValueElement[queue.Count]
						}
					}
				};
				{
					for (var i = 0; i < queue.Count; i++)
					{
						var property = queue[i];
						response.Values.KeyValues.KeyValue[i] =
							new KeyValueElement()
							{
								Name =
									String.Format("{0}/{1}/{2}",
									              property.OwnerObject.Type
									                      .ContentClass
									                      .DisplayName,
									              property.OwnerObject.ID,
									              property.Description
									                      .Identifier),
								Value = new[]
								{
									new KeyValueEntry()
									{
										Index = 0,
										Value =
											property.GetTextValue() ??
											String.Empty
									}
								}
							};
					}

					this._serviceHandler.SendSoapMessage(
						context, response.ToEnvelope());
				}
			}
		}

		public void HandleGetValuesRequest(
			HttpContext context, SoapGetValuesRequest request)
		{
			// Keys and KeySet must exist, or the client gets 402. A null Keys list inside them
			// yields a valid response with no values.
			if (request.Keys?.KeySet == null)
			{
				this._serviceHandler.SendUpnpError(context, 402, "Invalid Args");
				return;
			}

			var queue = new List<RuntimeProperty>();
			if (request.Keys.KeySet.Keys != null)
			{
				foreach (var key in request.Keys.KeySet.Keys)
				{
					if (String.IsNullOrEmpty(key.Name))
					{
						continue;
					}

					// For example, "A/<guid>/P" gives parts[1] as the object Guid and parts[2] as
					// the property identifier. Keys with another shape, a bad Guid, an unknown
					// object or an unknown property are skipped silently instead of failing the
					// request.
					var parts = key.Name.Split('/');
					if (parts.Length != 3)
					{
						continue;
					}

					Guid objectId;
					if (!Guid.TryParse(parts[1], out objectId))
					{
						continue;
					}

					var obj =
						this._runtimeContent.GetInstance(objectId, true);
					if (obj == null)
					{
						continue;
					}

					var property =
						obj.FindPropertyByIdentifier(parts[2]);

					// Each non-null instance from GetInstance is paired with one Release after the
					// property lookup, including when the property is not found.
					obj.Release();
					if (property == null)
					{
						continue;
					}

					queue.Add(property);
				}
			}

			{
				// Unlike the changed-values reply, this timestamp is taken after all lookups are
				// done.
				var response = new SoapGetValuesResponse()
				{
					Timestamp = DateTime.UtcNow.ToString("o"),
					Values = new KeyValuesRoot()
					{
						KeyValues = new KeyValuesElement()
						{
							KeyValue = new KeyValueElement[queue.Count]
						}
					}
				};

				for (var i = 0; i < queue.Count; i++)
				{
					var property = queue[i];
					response.Values.KeyValues.KeyValue[i] =
						new KeyValueElement()
						{
							Name =
								String.Format("{0}/{1}/{2}",
								              property.OwnerObject.Type
								                      .ContentClass.DisplayName,
								              property.OwnerObject.ID,
								              property.Description.Identifier),
							Value = new KeyValueEntry[]
							{
								new KeyValueEntry()
								{
									Index = 0,
									Value =
										property.GetTextValue() ??
										String.Empty
								}
							}
						};
				}

				this._serviceHandler.SendSoapMessage(
					context, response.ToEnvelope());
			}
		}

		public void HandleGetChangedValuesRequest(
			HttpContext context, SoapGetChangedValuesRequest request)
		{
			DateTime timestamp;
			// The timestamp is checked first, so a request with a bad timestamp gets 402 even when
			// its keys are also missing.
			if (!DateTime.TryParseExact(
				request.Timestamp, "o", CultureInfo.InvariantCulture,
				DateTimeStyles.None, out timestamp))
			{
				this._serviceHandler.SendUpnpError(context, 402, "Invalid Args");
				return;
			}

			if (timestamp.Kind == DateTimeKind.Local)
			{
				timestamp = timestamp.ToUniversalTime();
			}

			if (request.Keys?.KeySet == null)
			{
				this._serviceHandler.SendUpnpError(context, 402, "Invalid Args");
				return;
			}

			// The time is captured before the scan for the same reason as in
			// HandleGetSubscribedValuesRequest: changes during the scan stay newer than the
			// returned timestamp.
			var utcNow = DateTime.UtcNow.ToString("o");
			var queue = new List<RuntimeProperty>();
			if (request.Keys.KeySet.Keys != null)
			{
				foreach (var key in request.Keys.KeySet.Keys)
				{
					if (String.IsNullOrEmpty(key.Name))
					{
						continue;
					}

					var parts = key.Name.Split('/');
					if (parts.Length != 3)
					{
						continue;
					}

					Guid objectId;
					if (!Guid.TryParse(parts[1], out objectId))
					{
						continue;
					}

					var obj =
						this._runtimeContent.GetInstance(objectId, true);
					if (obj == null)
					{
						continue;
					}

					var property =
						obj.FindPropertyByIdentifier(parts[2]);

					obj.Release();
					if (property == null)
					{
						continue;
					}

					// A property never changed since the last cleanup has no entry and is left
					// out. Because the comparison is strict, with a stored time T and a client
					// timestamp T the property is not returned, while T plus one tick is.
					lock (this._lastPropertyChangeDate)
					{
						DateTime changeTimestamp;
						if (!this._lastPropertyChangeDate.TryGetValue(
							    property, out changeTimestamp))
						{
							continue;
						}

						if (changeTimestamp > timestamp)
						{
							queue.Add(property);
						}
					}
				}
			}

			var result = new SoapGetChangedValuesResponse()
			{
				Timestamp = utcNow,
				Values = new KeyValuesRoot()
				{
					KeyValues = new KeyValuesElement()
					{
						KeyValue = new KeyValueElement[queue.Count]
					}
				}
			};

			for (var i = 0; i < queue.Count; i++)
			{
				var property = queue[i];
				result.Values.KeyValues.KeyValue[i] =
					new KeyValueElement()
					{
						Name = String.Format("{0}/{1}/{2}",
						                     property.OwnerObject.Type
						                             .ContentClass.DisplayName,
						                     property.OwnerObject.ID,
						                     property.Description.Identifier),
						Value = new KeyValueEntry[]
						{
							new KeyValueEntry()
							{
								Index = 0,
								Value = property.GetTextValue() ?? String.Empty
							}
						}
					};
			}

			this._serviceHandler.SendSoapMessage(
				context, result.ToEnvelope());
		}

		public void HandleSetValuesRequest(
			HttpContext context, SoapSetValuesRequest request)
		{
			// Values and KeyValues are required. Malformed or unresolvable keys are skipped, but
			// the first value that fails stops the loop with error 600, and values set for earlier
			// keys in the same request stay set.
			if (request.Values?.KeyValues == null)
			{
				this._serviceHandler.SendUpnpError(context, 402, "Invalid Args");
				return;
			}

			if (request.Values.KeyValues.KeyValue != null)
			{
				foreach (var keyValue in request.Values.KeyValues.KeyValue)
				{
					if (String.IsNullOrEmpty(keyValue.Name))
					{
						continue;
					}

					var parts = keyValue.Name.Split('/');
					if (parts.Length != 3)
					{
						continue;
					}

					Guid objectId;
					if (!Guid.TryParse(parts[1], out objectId))
					{
						continue;
					}

					var obj =
						this._runtimeContent.GetInstance(objectId, true);
					if (obj == null)
					{
						continue;
					}

					var property =
						obj.FindPropertyByIdentifier(parts[2]);
					if (property == null)
					{
						obj.Release();
						continue;
					}

					// Set the new property value.
					bool success;
					// A missing entry list, an empty list or a null first value is passed to
					// TryParse as null, and whether that clears or fails is up to the property.
					if (keyValue.Value == null || keyValue.Value.Length == 0 ||
					    keyValue.Value[0]?.Value == null)
					{
						success = property.TryParse(null);
					}
					else
					{
						var value = keyValue.Value[0].Value;
						var allowSet = true;
						// Ordering applies only when SetCount is present and parses as an integer.
						// A non-numeric SetCount leaves allowSet true, so the set is not checked.
						if (keyValue.Value[0].SetCount != null)
						{
							int setCount;
							if (Int32.TryParse(
								keyValue.Value[0].SetCount, out setCount))
							{
								allowSet = false;
								lock (this._setCounterDict)
								{
									// A null ClientIdentifier becomes an empty string inside the
									// key, so every client without an identifier shares one
									// counter per object and property.
									var key = new SetCounterDictKey(
										property.OwnerObject.ID,
										property.Description.Identifier,
										keyValue.Value[0].ClientIdentifier);
									int setCounter;
									// The first count seen for a key is always accepted and
									// stored. After that a count must be larger: with 5 stored, 6
									// is accepted and stored while 5 or 3 is rejected, and the
									// rejection surfaces as error 600.
									if (!this._setCounterDict.TryGetValue(
										    key, out setCounter))
									{
										this._setCounterDict.Add(
											key, setCount);
										allowSet = true;
									}
									else if (setCount - setCounter > 0)
									{
										this._setCounterDict[key] = setCount;
										allowSet = true;
									}
								}
							}
						}

						success = allowSet &&
						          property.TryParse(value);
					}

					// The instance is released before the error reply because the return skips the
					// Release at the end of the loop body.
					if (!success)
					{
						obj.Release();
						this._serviceHandler.SendUpnpError(context, 600,
						                                   "Argument Value Invalid");
						return;
					}

					obj.Release();
				}
			}

			var response = new SoapSetValuesResponse();
			this._serviceHandler.SendSoapMessage(context, response.ToEnvelope());
		}

		public void HandleKeyDescriptionRequest(
			HttpContext context, SoapGetKeyDescriptionRequest request)
		{
			// Only instances with a non-empty value for the identifier property contribute, and
			// from those only properties carrying the published attribute are described.
			var objects = this._runtimeContent.GetAllInstances(null);
			var foundProperties = new List<RuntimeProperty>();
			foreach (var toplevel in objects)
			{
				var uuid =
					toplevel.GetPropertyValue<string, string>(BaseContentClass
					                                          .PropertyIdentifier);
				if (!String.IsNullOrEmpty(uuid))
				{
					foundProperties.AddRange(
						toplevel.Properties.Where(
							property => property.Description.HasAttribute(
								ContentObjectPropertyPublishedAttribute
									.AttributeID)));
				}
			}

			{
				var response = new SoapGetKeyDescriptionResponse();
				{
					var output = new KeyDescriptionsRoot();
					{
						output.KeyDescriptions = new KeyDescriptionsRootElement()
						{
							KeyDescription =
								new
									KeyDescriptionElement[foundProperties.Count]
						};
						response.Description = output;
						var index = 0;
						foreach (var property in foundProperties)
						{
							// Min and Max stay null when the range attribute or its bound is
							// absent, and XmlSerializer then omits those attributes.
							String minValue = null;
							String maxValue = null;
							var minMaxValues =
								property.Description.GetAttribute(
									ContentObjectPropertyValueRangeAttribute
										.AttributeID) as
									ContentObjectPropertyValueRangeAttribute;
							if (minMaxValues != null)
							{
								if (minMaxValues.Min != null)
								{
									minValue =
										minMaxValues.Min.ToString();
								}

								if (minMaxValues.Max != null)
								{
									maxValue =
										minMaxValues.Max.ToString();
								}
							}

							// Direction is "readWrite" only when all bits of RuntimeReadWrite are
							// present in Access; a property with just some of those bits is
							// reported as "read".
							response.Description.KeyDescriptions.KeyDescription[index] =
								new KeyDescriptionElement()
								{
									Name = String
									       .Format("{0}/{1}/{2}",
									               property.OwnerObject.Type.ContentClass.DisplayName,
									               property.OwnerObject.ID,
									               property.Description.Identifier),
									Type = property.Description.Type.RuntimeValueType.Name,
									Min = minValue,
									Max = maxValue,
									Direction = ((property.Description.Access & ContentObjectPropertyAccess.RuntimeReadWrite) == ContentObjectPropertyAccess.RuntimeReadWrite ? "readWrite" : "read")
								};
							index++;
						}

						this._serviceHandler.SendSoapMessage(
							context, response.ToEnvelope());
					}
				}
			}
		}

		/// <summary>
		/// The change time is stored under the lock before subscriptions are notified, so a woken
		/// GetSubscribedValues request finds it. A null property is not stamped but is still passed
		/// to every subscription.
		/// </summary>
		private void HandleContentPropertyChanged(
			object sender, ValueEventArgs<RuntimeProperty> e)
		{
			lock (this._lastPropertyChangeDate)
			{
				var property = e.Value;
				if (property != null)
				{
					this._lastPropertyChangeDate[property] = DateTime.UtcNow;
				}
			}

			foreach (var subscription in this._subscriptions.Values)
			{
				subscription.NotifyPropertyChanged(e.Value);
			}
		}

		/// <summary>
		/// After cleanup every property counts as unchanged until it changes again, and set
		/// counters start over so any SetCount is accepted once. Subscriptions are left in place.
		/// </summary>
		private void HandleRuntimeContentCleanupFinished(
			object sender, ItemCollectionEventArgs<RuntimeContentObject> e)
		{
			lock (this._lastPropertyChangeDate)
			{
				this._lastPropertyChangeDate.Clear();
			}

			lock (this._setCounterDict)
			{
				this._setCounterDict.Clear();
			}
		}

		/// <summary>
		/// A Reset clears both maps like a cleanup. A Remove drops only the entries whose owner
		/// object ID matches a removed item, and the casts require OldItems to hold Guids.
		/// </summary>
		private void HandleRuntimeContentContentChanged(
			object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				lock (this._lastPropertyChangeDate)
				{
					this._lastPropertyChangeDate.Clear();
				}

				lock (this._setCounterDict)
				{
					this._setCounterDict.Clear();
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				lock (this._setCounterDict)
				{
					for (var i = 0; i < e.OldItems.Count; i++)
					{
						var removalKeyList =
							new List<SetCounterDictKey>(e.OldItems.Count);
						// Matching keys are collected first and removed afterwards because a
						// Dictionary cannot be changed while its Keys are being enumerated.
						foreach (var key in this._setCounterDict.Keys)
						{
							if (key.ObjectId != (Guid) e.OldItems[i])
							{
								continue;
							}

							removalKeyList.Add(key);
						}

						for (var j = 0; j < removalKeyList.Count; j++)
						{
							this._setCounterDict.Remove(removalKeyList[j]);
						}
					}
				}

				// The same two-pass removal applies to change times, matched through each
				// property's owner object ID.
				lock (this._lastPropertyChangeDate)
				{
					var removalKeyList = new List<RuntimeProperty>(e.OldItems.Count);
					for (var i = 0; i < e.OldItems.Count; i++)
					{
						foreach (var key in this._lastPropertyChangeDate.Keys)
						{
							if (key.OwnerObject.ID != (Guid) e.OldItems[i])
							{
								continue;
							}

							removalKeyList.Add(key);
						}
					}

					for (var i = 0; i < removalKeyList.Count; i++)
					{
						this._lastPropertyChangeDate.Remove(removalKeyList[i]);
					}
				}
			}
		}

		#endregion

		#region Nested Types

		/// <summary>
		/// Identifies one set counter by object, property identifier and client identifier.
		/// ObjectId is exposed so that entries can be purged when an object is removed.
		/// </summary>
		private sealed class SetCounterDictKey
		{
			#region Data-Members

			private readonly String _propertyId;
			private readonly String _remoteClientId;

			#endregion

			#region Constructors

			public SetCounterDictKey(
				Guid objectId, String propertyId, String remoteClientId)
			{
				this.ObjectId = objectId;
				this._propertyId = propertyId;
				this._remoteClientId = remoteClientId ?? String.Empty;
			}

			#endregion

			#region Properties

			public Guid ObjectId { get; }

			#endregion

			#region Methods

			/// <summary>
			/// Two keys are equal only when all three parts match, with ordinal string comparison
			/// for the two identifiers.
			/// </summary>
			public override bool Equals(object obj)
			{
				var result = false;

				var other = obj as SetCounterDictKey;
				if (other != null)
				{
					result = (this.ObjectId.Equals(other.ObjectId) &&
					          this._propertyId.Equals(other._propertyId) &&
					          this._remoteClientId.Equals(
						          other._remoteClientId));
				}

				return result;
			}

			public override int GetHashCode()
			{
				// The hash starts from the object ID hash and folds in each string with a multiply
				// by 397 and XOR. This is consistent with Equals because it uses the same three
				// fields.
				var hash = 0;
				unchecked
				{
					hash ^= this.ObjectId.GetHashCode();
					hash = (hash * 397) ^ this._propertyId.GetHashCode();
					hash = (hash * 397) ^ this._remoteClientId.GetHashCode();
				}

				return hash;
			}

			#endregion
		}

		#endregion
	}
}
