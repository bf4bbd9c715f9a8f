// Short names that the configuration savers of namespace A use for the ENet management contracts
// of Torverex.Devices.ENet.Management; each stands for the readable type it is aliased to here.
global using NNA = Torverex.Devices.ENet.Management.ISymplConfigurationAdapter;
