/*
 * Keeps a ChannelSpecsManager's channels in step with the devices of the system model. A full load
 * clears the manager, adds every device function whose function class matches the manager's, then
 * tells the layout manager that the resynchronisation is done. Device creation and deletion add or
 * remove only the matching functions of the devices involved. All three paths use the same test:
 * the function descriptor's type has a function class equal to the manager's FunctionClass.
 */
using System.Collections.Generic;

using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Configuration;
using Torverex.OldRenderEngine.Engine.Channels.Specification;

namespace Torverex.OldRenderEngine.Engine.Channels
{

  public sealed class ChannelSpecsManagerSystemModelObserver : ShowTopologyObserver
  {
    #region Private Fields
    
    private readonly ChannelSpecsManager m_mgr;
    private readonly ISystemModel m_systemModel;
    private readonly LayoutManager m_layoutManager; 
    #endregion

    #region Constructors

    public ChannelSpecsManagerSystemModelObserver(ISystemModel systemModel, LayoutManager layoutManager, ChannelSpecsManager channelsManager)
      : base(systemModel)
    {
      m_systemModel = systemModel;
      m_layoutManager = layoutManager;
      m_mgr = channelsManager;
    }

    #endregion

    #region Methods

    protected override void Clear()
    {
      m_mgr.Clear();
    }

    /// <summary>
    /// Only LoadShowTopology and ReloadShowTopologyInNeutralState rebuild the channels; for any
    /// other caller type the method returns before Clear, so the existing channels stay.
    /// </summary>
    protected override void LoadFromModel(UpdateCallerType callerType)
    {
      /* The show topology is only loaded into the neutral state. */

      switch (callerType)
      {
        case UpdateCallerType.LoadShowTopology:
        case UpdateCallerType.ReloadShowTopologyInNeutralState:
          break;
        default:
          return;
      }

      Clear();

      IDeviceFunctionClass funClass = m_mgr.FunctionClass;
      IList<ISystemDevice> devices = m_systemModel.Devices;
      // Matching functions are gathered first and handed over in one AddChannels call rather than
      // one call per function.
      List<IDeviceFunction> deviceFunctions = new List<IDeviceFunction>();
      if (devices != null)
      {
        int numdevices = devices.Count;
        for (int i = 0; i < numdevices; i++)
        {
          IList<IBusInterface> busInterfaces = devices[i].BusInterfaces;
          for (int j = 0, numBusInterfaces = busInterfaces.Count; j < numBusInterfaces; j++)
          {
            IList<IDeviceFunction> deviceFuncs = busInterfaces[j].Functions;
            for (int k = 0, numFunc = deviceFuncs.Count; k < numFunc; k++)
            {
              IDeviceFunction deviceFunction = deviceFuncs[k];
              if (deviceFunction.Descriptor.Type.FunctionClass == funClass)
              {
                deviceFunctions.Add(deviceFunction);
              }
            }
          }
        }
        // When nothing matches, AddChannels is skipped, but the channels stay cleared.
        if (deviceFunctions.Count > 0)
        {
          m_mgr.AddChannels(deviceFunctions);
        }
      }
      // Runs even when the model has no device list or no matching function, so the layout manager
      // is told after every full load.
      m_layoutManager.NotifyResynchronizeCompleted(m_mgr.FunctionClass);
    }

    protected override void OnDevicesCreated(ISystemDevice[] devices)
    {
      IDeviceFunctionClass funClass = m_mgr.FunctionClass;
      foreach (ISystemDevice device in devices)
      {
        foreach (IBusInterface busInterface in device.BusInterfaces)
        {
          foreach (IDeviceFunction deviceFunction in busInterface.Functions)
          {
            if (deviceFunction.Descriptor.Type.FunctionClass == funClass)
            {
              // Functions of created devices are added one at a time rather than in a batch.
              m_mgr.AddChannel(deviceFunction);
            }
          }
        }
      }
    }

    protected override void OnDevicesDeleted(ISystemDevice[] devices)
    {
      IDeviceFunctionClass funClass = m_mgr.FunctionClass;
      List<IDeviceFunction> chanelsToRemove = new List<IDeviceFunction>();
      foreach (ISystemDevice device in devices)
      {
        foreach (IBusInterface busInterface in device.BusInterfaces)
        {
          foreach (IDeviceFunction deviceFunction in busInterface.Functions)
          {
            if (deviceFunction.Descriptor.Type.FunctionClass == funClass)
            {
              chanelsToRemove.Add(deviceFunction);
            }
          }
        }
      }
      // Called even when the list is empty.
      m_mgr.RemoveChannels(chanelsToRemove);
    }  
    #endregion
  }
}
