// 030 (Torverex.Devices.Contracts.Internal) holds the DALI engine contracts that 017's files name
// without a namespace; namespace A's files name the short types of Torverex.Dali without a using.
global using Torverex.Devices.Contracts.Internal.Dali.Engine;
global using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
global using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
global using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Topology;
global using Torverex.Dali;

// The command files' usings name this namespace; the property classes meant for it are not written yet.
namespace Torverex.Dali.Engine.Data { }
