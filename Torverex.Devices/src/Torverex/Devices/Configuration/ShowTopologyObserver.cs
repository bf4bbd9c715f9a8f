/*
 * Base for views that mirror a system model's topology. Activate loads the whole view from the
 * model, subscribes to the model's events, and only then marks the observer active. Deactivate
 * unsubscribes and marks it inactive without clearing the view. While subscribed, each model event
 * is routed to a protected virtual hook that derived classes override, and most handlers forward
 * only while the observer is active. Load and clear notifications rebuild or empty the view
 * through the abstract LoadFromModel and Clear.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using System;

namespace Torverex.Devices.Configuration;

public abstract class ShowTopologyObserver : IShowTopologyObserver
{
    /// <summary>
    /// Set only after the first load and subscription finish, so a second Activate call does
    /// nothing, and so does Deactivate without a prior Activate.
    /// </summary>
    private bool isActive;

    private readonly ISystemModel model;

    /// <summary>
    /// Полностью перезагружает отображение данных.
    /// </summary>
    protected abstract void LoadFromModel(UpdateCallerType callerType);

    /// <summary>
    /// Полностью очищает отображение данных.
    /// </summary>
    protected abstract void Clear();

    protected ShowTopologyObserver(ISystemModel model)
    {
        this.model = model;
    }

    public ISystemModel Model => model;

    /// <summary>
    /// Активирует отображение данных.
    /// </summary>
    public void Activate()
    {
        // The view is filled before subscribing, with External as the caller type. If
        // LoadFromModel throws, no handlers are attached and the observer stays inactive.
        if (!isActive)
        {
            LoadFromModel(UpdateCallerType.External);

            Subscribe();

            isActive = true;
        }
    }

    /// <summary>
    /// Деактивирует отображение данных.
    /// </summary>
    public void Deactivate()
    {
        if (isActive)
        {
            // The view keeps its current content; a later Activate reloads it from the model.
            Unsubscribe();

            isActive = false;
        }
    }

    /// <summary>
    /// Выполняется перед изменением параметра.
    /// </summary>
    /// <param name="attribute">Параметр, который будет изменен</param>
    protected virtual void OnAttributeChanging(IAttributeAccessorBase attribute)
    {
    }

    /// <summary>
    /// Выполняется после изменения значения параметра.
    /// </summary>
    /// <param name="attribute">Параметр, который был изменен</param>
    protected virtual void OnAttributeChanged(IAttributeAccessorBase attribute)
    {
    }

    /// <summary>
    /// Выполняется после создания шины.
    /// </summary>
    /// <param name="bus">Только что созданная шина</param>
    protected virtual void OnBusCreated(IBus bus)
    {
    }

    /// <summary>
    /// Выполняется после удаления шины.
    /// </summary>
    /// <param name="bus">Удаленная шина</param>
    protected virtual void OnBusDeleted(IBus bus)
    {
    }

    protected virtual void OnDeviceConnected(IBusRole role, IBusInterface busInterface)
    {
    }

    protected virtual void OnDeviceDisconnected(IBusRole role, IBusInterface busInterface)
    {
    }

    /// <summary>
    /// Выполняется после создания устройств.
    /// </summary>
    /// <param name="devices">Только что созданные устройства</param>
    protected virtual void OnDevicesCreated(ISystemDevice[] devices)
    {
    }

    /// <summary>
    /// Выполняется после удаления устройств.
    /// </summary>
    /// <param name="devices">Удаленные устройства</param>
    protected virtual void OnDevicesDeleted(ISystemDevice[] devices)
    {
    }

    /// <summary>
    /// Must mirror Unsubscribe handler for handler, otherwise a deactivated observer would keep
    /// receiving events and stay attached to the model.
    /// </summary>
    private void Subscribe()
    {
        Model.BusCreated += ModelBusCreated;
        Model.BusDeleted += ModelBusDeleted;

        Model.DevicesCreated += ModelDevicesCreated;
        // The model's DeviceDeleted event is bound to the plural devices-deleted handler.
        Model.DeviceDeleted += ModelDevicesDeleted;

        Model.DeviceConnected += ModelDeviceConnected;
        Model.DeviceDisconnected += ModelDeviceDisconnected;

        Model.AttributeChanging += ModelAttributeChanging;
        Model.AttributeChanged += ModelAttributeChanged;

        Model.Loaded += ModelLoaded;
        Model.Cleared += ModelCleared;
    }

    private void Unsubscribe()
    {
        Model.BusCreated -= ModelBusCreated;
        Model.BusDeleted -= ModelBusDeleted;

        Model.DevicesCreated -= ModelDevicesCreated;
        Model.DeviceDeleted -= ModelDevicesDeleted;

        Model.DeviceConnected -= ModelDeviceConnected;
        Model.DeviceDisconnected -= ModelDeviceDisconnected;

        Model.AttributeChanging -= ModelAttributeChanging;
        Model.AttributeChanged -= ModelAttributeChanged;

        Model.Loaded -= ModelLoaded;
        Model.Cleared -= ModelCleared;
    }

    /// <summary>
    /// Not guarded by isActive: a model load always rebuilds the view, passing along the caller
    /// type from the event.
    /// </summary>
    private void ModelLoaded(object sender, LoadedTopologyObserverEventArgs e)
    {
        LoadFromModel(e.CallerType);
    }

    /// <summary>
    /// Also unguarded: a model clear always empties the view.
    /// </summary>
    private void ModelCleared(object sender, EventArgs e)
    {
        Clear();
    }

    /// <summary>
    /// Like the other guarded handlers, it drops the event unless the observer is active, then
    /// unwraps the event data and calls the matching hook.
    /// </summary>
    private void ModelAttributeChanging(object sender, AttributeEventArgs e)
    {
        if (isActive)
        {
            OnAttributeChanging(e.Attribute);
        }
    }

    private void ModelAttributeChanged(object sender, AttributeEventArgs e)
    {
        if (isActive)
        {
            OnAttributeChanged(e.Attribute);
        }
    }

    private void ModelBusCreated(object sender, BusEventArgs e)
    {
        if (isActive)
        {
            OnBusCreated(e.Bus);
        }
    }

    private void ModelBusDeleted(object sender, BusEventArgs e)
    {
        if (isActive)
        {
            OnBusDeleted(e.Bus);
        }
    }

    private void ModelDeviceConnected(object sender, BusRoleEventArgs e)
    {
        if (isActive)
        {
            OnDeviceConnected(e.BusRole, e.BusInterface);
        }
    }

    private void ModelDeviceDisconnected(object sender, BusRoleEventArgs e)
    {
        if (isActive)
        {
            OnDeviceDisconnected(e.BusRole, e.BusInterface);
        }
    }

    private void ModelDevicesCreated(object sender, SystemDeviceEventArgs e)
    {
        if (isActive)
        {
            OnDevicesCreated(e.Devices);
        }
    }

    private void ModelDevicesDeleted(object sender, SystemDeviceEventArgs e)
    {
        if (isActive)
        {
            OnDevicesDeleted(e.Devices);
        }
    }
}
