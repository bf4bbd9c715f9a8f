// Short names that A.DataCollector and the A data targets use for the collected data items of
// Torverex.Devices.DataCollection; each stands for the readable type it is aliased to here.
global using SRD = Torverex.Devices.DataCollection.CollectedSensorData;
global using ORD = Torverex.Devices.DataCollection.CollectedTagData;
global using MRD = Torverex.Devices.DataCollection.CollectedConfigurationData;
