using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Torverex.Dali
{
  /// <summary>
  /// Implements a physical device with generic properties and property factories for adding
  /// and removing properties during runtime.
  /// </summary>
  /// <seealso cref="TypedDeviceBase" />
  /// <seealso cref="System.IDisposable" />
  /// <seealso cref="System.Collections.IEnumerable" />
  internal sealed class TH : IEnumerable, IDisposable
  {
    private readonly Dictionary<string, LH> properties;
    /// <summary>
    /// Holds only properties whose IsOutOfSync was true when D(LH) last ran; abf() reports whether
    /// any remain.
    /// </summary>
    private readonly Dictionary<string, LH> outOfSyncProperties;
    private readonly bool isActive;
    private EW propertyObserver;
    private readonly CW parent;
    private ReadOnlyDictionary<string, LH> readOnlyProperties;
    private bool isReadOnly;

    /// <summary>
    /// Initializes a new instance of the <see cref="TypedDeviceBase" /> class.
    /// </summary>
    /// <param name="parent">Parent line engine.</param>
    internal TH(CW parent)
    {
      this.properties = new Dictionary<string, LH>();
      this.outOfSyncProperties = new Dictionary<string, LH>();
      // The read-only view wraps the live dictionary, so it shows every later add and remove.
      this.Properties = new ReadOnlyDictionary<string, LH>(this.properties);
      this.IsReadOnly = false;

      this.parent = parent;

      this.isActive = true;
    }

    /// <summary>
    /// Releases all resources that is used.
    /// </summary>
    public void Dispose()
    {
      // The values are copied and the dictionary cleared before disposing, so disposal code never
      // sees a dictionary that is being changed.
      List<LH> disposableProperties = this.properties.Values.ToList();
      this.properties.Clear();
      for (int i = 0; i < disposableProperties.Count; ++i)
      {
        disposableProperties[i]?.Dispose();
      }
    }

    /// <summary>
    /// Gets the owner dali bus.
    /// </summary>
    /// <value>The parent dali bus.</value>
    public CW Parent
    {
      get
      {
        return this.parent;
      }
    }

    /// <summary>
    /// Gets the property observer.
    /// </summary>
    /// <value>The property observer.</value>
    public EW PropertyObserver
    {
      get
      {
        return this.propertyObserver;
      }
      set
      {
        // Assigning the same observer again does not walk the properties.
        if (this.propertyObserver == value)
        {
          return;
        }

        this.propertyObserver = value;

        foreach (KeyValuePair<string, LH> kvp in this.properties)
        {
          kvp.Value.PropertyObserver = this.propertyObserver;
        }
      }
    }

    /// <summary>
    /// Gets the device properties.
    /// </summary>
    /// <value>The properties.</value>
    public ReadOnlyDictionary<string, LH> Properties
    {
      get
      {
        return this.readOnlyProperties;
      }
      protected set
      {
        this.readOnlyProperties = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is read only.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is read only; otherwise, <c>false</c>.
    /// </value>
    public bool IsReadOnly
    {
      get
      {
        return this.isReadOnly;
      }
      protected set
      {
        this.isReadOnly = value;
      }
    }

    /// <summary>
    /// Returns an array of all available properties.
    /// </summary>
    /// <returns>Array of properties.</returns>
    public LH[] D()
    {
      return this.properties.Values.ToArray();
    }

    /// <summary>
    /// Gets the <see cref="LH"/> with the specified identifier.
    /// </summary>
    /// <param name="name">Name of the property.</param>
    /// <returns>Device property with specified identifier, or <c>null</c> if not available.</returns>
    public LH D(string name)
    {
      this.properties.TryGetValue(name, out LH property);
      return property;
    }

    public DI abi(string name)
    {
      return (DI)D(name);
    }

    public ZW abj(string name)
    {
      return (ZW)D(name);
    }

    public DX abk(string name)
    {
      return (DX)D(name);
    }

    /// <summary>
    /// Gets a value indicating whether any out of sync valued properties exist.
    /// </summary>
    /// <returns><c>true</c> if any out of sync valued properties exist; otherwise, <c>false</c>.</returns>
    public bool abf()
    {
      return this.outOfSyncProperties.Count > 0;
    }

    /// <summary>
    /// Returns an enumerator that iterates through an enclosed properties of a typed device.
    /// </summary>
    /// <returns>Enumerator of the <see cref="TypedDeviceBase"/> containing <see cref="LH">properties</see>.</returns>
    public Dictionary<string, LH>.Enumerator abg()
    {
      return this.properties.GetEnumerator();
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>A string that represents the current object.</returns>
    public string abh()
    {
      string result = string.Empty;
      result += "Device holds the following properties:\r\n";
      foreach (KeyValuePair<string, LH> kvp in this.Properties)
      {
        // Throws if a property's PropertyValue is null.
        result += "  PropId = " + kvp.Value.Id + ",  type = " + kvp.Value.PropertyValue.GetType().Name + ",  value = " + kvp.Value.PropertyValue + "\r\n";
      }

      result += "\r\n";
      return result;
    }

    /// <summary>
    /// Updates a bus device properties out of sync property queue.
    /// </summary>
    /// <param name="property">Property that has been updated.</param>
    internal void D(LH property)
    {
      if (property == null)
      {
        return;
      }

      // is the value synchronized with the current physical value?
      bool isInList = this.outOfSyncProperties.ContainsKey(property.Id);

      // Keeps the out-of-sync map matching the property's current flag; calling it again with the
      // same state changes nothing.
      if (!property.IsOutOfSync)
      {
        if (isInList)
        {
          this.outOfSyncProperties.Remove(property.Id);
        }
      }
      // send to light when not yet done!
      else if (!isInList)
      {
        this.outOfSyncProperties[property.Id] = property;
      }
    }

    /// <summary>
    /// A method that is called after a property was added after initialization of this device.
    /// </summary>
    /// <param name="property"> that was added.</param>
    internal void M(LH property)
    {
      if (property == null)
      {
        throw new ArgumentNullException("AddedPropertyNotifyCallback");
      }

      // do not assign different device
      try
      {
        // Add throws ArgumentException for a duplicate Id; the observer and sync steps run only
        // when the add succeeded.
        this.properties.Add(property.Id, property);
        property.PropertyObserver = this.PropertyObserver;
        // A property added while out of sync is queued for sending at once.
        this.D(property);
      }
      catch (ArgumentException)
      {
        throw new ArgumentException("Property ID: " + property.Id + " is already added to this typed device!");
      }
    }

    internal void abl(string name)
    {
      if (this.properties.ContainsKey(name))
      {
        try
        {
          // Removes the entry from both maps so a removed property is never sent again.
          this.properties.Remove(name);
          this.outOfSyncProperties.Remove(name);
        }
        catch (Exception e)
        {
          System.Console.WriteLine(e);
        }
      }
    }

    /// <summary>
    /// Synchronizes the property.
    /// </summary>
    /// <param name="executionStatus">The execution status.</param>
    internal void D(ZI executionStatus)
    {
      if (executionStatus == null)
      {
        throw new ArgumentNullException("SynchronizationCallback");
      }

      foreach (KeyValuePair<string, LH> kvp in this.Properties)
      {
        // Only FW properties carry bank and cell positions; all others are skipped.
        if (!(kvp.Value is FW synchronizedProperty))
        {
          continue;
        }

        kvp.Value.L(executionStatus, synchronizedProperty.BankIndex, synchronizedProperty.CellIndex, synchronizedProperty.CellCount, synchronizedProperty.ByteOrder);
      }
    }

    /// <summary>
    /// Determines whether this instance has device properties with the specified SynchronizationPriority.
    /// </summary>
    /// <param name="priority">The SynchronizationPriority.</param>
    /// <param name="equal">if set to <c>true</c> properties with equal or greater priority are taken, otherwise properties shall equal.</param>
    /// <returns>
    /// True if at least one device property has the defined SynchronizationPriority.
    /// </returns>
    internal bool D(LH.XH priority, bool equal)
    {
      // isActive is set in the constructor and never changed in this class.
      if (!this.isActive)
      {
        return false;
      }

      foreach (KeyValuePair<string, LH> property in this.Properties)
      {
        if (property.Value == null)
        {
          continue;
        }

        // A property that KY() marks is reported no matter what its priority is.
        if (property.Value.KY())
        {
          return true;
        }

        // With equal true, any priority at or above the given one matches; otherwise it must match
        // exactly.
        if (equal ? property.Value.Priority >= priority : property.Value.Priority == priority)
        {
          if (property.Value.DY() || property.Value.abs())
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Checks this instance for properties to send.
    /// </summary>
    /// <param name="onlyApq">Add only properties that are in APQs.</param>
    /// <returns>Device property that is to send now.</returns>
    internal LH D(bool onlyApq)
    {
      LH deviceProperty = null;
      foreach (KeyValuePair<string, LH> property in this.Properties)
      {
        if (onlyApq && !property.Value.D)
        {
          continue;
        }

        // A send state of zero means nothing is to be sent; the first property in dictionary order
        // that has one is returned.
        if (property.Value.SendState == 0)
        {
          continue;
        }

        deviceProperty = property.Value;

        break;
      }

      return deviceProperty;
    }

    /// <summary>
    /// Gets a property to be sent next.
    /// This is done by iterating through the device properties available and check for the highest priority and the number of foregin referecnes.
    /// </summary>
    /// <param name="id">Property to be sent.</param>
    /// <param name="minPriority">Minimum item priority to be looking for.</param>
    /// <param name="equal">Flag whether to get device properties with determined, exact priority.</param>
    /// <param name="onlyApq">Add only properties that are in APQs.</param>
    /// <exception cref="ArgumentNullException">Thrown If id is null.</exception>
    internal LH D(ref string id, LH.XH minPriority, bool equal, bool onlyApq)
    {
      // An empty id starts the search at the first property; otherwise it starts at the property
      // with that id.
      if (id == null)
      {
        throw new ArgumentNullException("id");
      }

      LH property = null;
      using (IEnumerator<KeyValuePair<string, LH>> propertiesEnumerator = this.Properties.GetEnumerator())
      {
        if (id.Length == 0)
        {
          // On an empty dictionary Current holds a default pair whose Value is null, so the loop
          // below finds nothing and returns null.
          propertiesEnumerator.MoveNext();
        }
        else
        {
          // If the id is not found the enumerator runs to the end and no property is returned.
          while (propertiesEnumerator.MoveNext())
          {
            if (propertiesEnumerator.Current.Value.Id == id)
            {
              break;
            }
          }
        }

        do
        {
          property = propertiesEnumerator.Current.Value;

          // Check if device property meets filter requirements provided in parameter 
          if (property != null)
          {
            // A property that should be sent is a candidate when automatic sending is possible whereas the device is online
            // and has valid local and physical light values
            // -> if not available skip
            // -> if not apq and onlyApq this also leads to skipping 
            if (onlyApq && !property.D)
            {
              property = null;
            }
            // Property status means more or less whatever the register field might be (online status, input values),
            // not dependent on physical value
            // Statuses are sent in any case periodically, thus ignore them!
            else if (!property.abs() && !property.DY())
            {
              property = null;
            }
            // Check if property is input/setup or synchronized priority to be returned by this method:
            else
            {
              // SetAsSynchronized property is being sent in any case
              if (property.KY())
              {
                // A KY() property is returned no matter what its priority is.
                break;
              }
              // An Input/Setup priority is to equal or above parameter minPriority should be send =>
              //   retrieve next matching is in list 

              // Check to be below or equal the maximum allowed priority
              if (equal ? property.Priority >= minPriority : property.Priority == minPriority)
              {
                break;
              }

              property = null;
              continue;
            }
          }
        }
        while (propertiesEnumerator.MoveNext());

        // The id of the entry after the result is written back so the next call continues from
        // there; at the end the id becomes empty and the next call starts again at the beginning.
        if (propertiesEnumerator.MoveNext())
        {
          if (propertiesEnumerator.Current.Value != null)
          {
            id = propertiesEnumerator.Current.Value.Id;
          }
          else
          {
            id = string.Empty;
          }
        }
        else
        {
          id = string.Empty;
        }
      }

      return property;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.abg();
    }
  }
}
