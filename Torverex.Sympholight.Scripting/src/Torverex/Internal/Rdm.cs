/*
 * Gives scripts access to RDM controllers, ports and root devices, and lets them build and send
 * RDM commands, by forwarding each call to the shared SympholightScripting.Instance. Every public
 * member runs CheckMethodLicense with the current method, after any argument checks, so bad
 * arguments are reported before a license failure. Objects the instance returns are wrapped in new
 * RdmController, RdmPort or RdmRootDevice objects. Single-item lookups that find nothing throw a
 * not-found exception instead of returning null. Most Send overloads rebuild the script's command
 * through the instance before it is sent.
 */
using System;
using System.Net;
using System.Reflection;
using Torverex.Contracts.Devices;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Rdm;
using Torverex.License.Contracts.Internal;
using Torverex.Sympholight.Scripting.Api;

namespace Torverex.Internal
{
    [License( LicenseOptions.Rdm )]
    internal sealed class Rdm : IRdm, IRdmRootDeviceProvider, IRdmCommandSender, IRdmCommandBuilder
    {
        /// <summary>
        /// Each read builds a new array and wraps every controller the scripting instance reports
        /// in an RdmController, keeping the same order and count; an empty source gives an empty
        /// array.
        /// </summary>
        public IRdmController[] Controllers
        {
            get
            {
                SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
                IRdmController[] controllers = SympholightScripting.Instance.Controllers;
                IRdmController[] retVal = new IRdmController[controllers.Length];

                int i = 0;
                foreach ( IRdmController rdmController in controllers )
                {
                    retVal[i] = new RdmController( rdmController );
                    i++;
                }

                return retVal;
            }
        }
        /// <summary>
        /// Works the same way as Controllers: a fresh array of RdmRootDevice wrappers, one per root
        /// device and in the same order.
        /// </summary>
        public IRdmRootDevice[] RootDevices
        {
            get
            {
                SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
                IRdmRootDevice[] rootDevices = SympholightScripting.Instance.RootDevices;
                IRdmRootDevice[] retVal = new IRdmRootDevice[rootDevices.Length];

                int i = 0;
                foreach ( IRdmRootDevice rootDevice in rootDevices )
                {
                    retVal[i] = new RdmRootDevice( rootDevice );
                    i++;
                }

                return retVal;
            }
        }
        
        /// <summary>
        /// The script's command is rebuilt through the scripting instance's BuildCommand from its
        /// Pid, IsGetCommand flag and Payload, and the sender receives that rebuilt object. A null
        /// command is rejected before the license check runs.
        /// </summary>
        public void SendBroadcast( IRdmCommand command )
        {
            if ( command == null ) throw new ArgumentNullException( nameof(command) );
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            ( (IRdmCommandSender)SympholightScripting.Instance ).SendBroadcast( SympholightScripting.Instance.BuildCommand( command.Pid, command.IsGetCommand, command.Payload ) );
        }
        /// <summary>
        /// Same rebuild as the plain broadcast; the manufacturer ID is passed through to the sender
        /// unchanged.
        /// </summary>
        public void SendBroadcast( IRdmCommand command, ushort manufacturerId )
        {
            if ( command == null ) throw new ArgumentNullException( nameof(command) );
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            ( (IRdmCommandSender)SympholightScripting.Instance ).SendBroadcast( SympholightScripting.Instance.BuildCommand( command.Pid, command.IsGetCommand, command.Payload ), manufacturerId );
        }
        /// <summary>
        /// Sends to one device named by manufacturer and device ID, with the command rebuilt the
        /// same way as for broadcasts.
        /// </summary>
        public void Send( IRdmCommand command, ushort manufacturerId, uint deviceId )
        {
            if ( command == null ) throw new ArgumentNullException( nameof(command) );
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            ( (IRdmCommandSender)SympholightScripting.Instance ).Send( SympholightScripting.Instance.BuildCommand( command.Pid, command.IsGetCommand, command.Payload ), manufacturerId, deviceId );
        }
        /// <summary>
        /// Same as the previous overload, with the sub-device ID passed on as the last argument.
        /// </summary>
        public void Send( IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId )
        {
            if ( command == null ) throw new ArgumentNullException( nameof(command) );
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            ( (IRdmCommandSender)SympholightScripting.Instance ).Send( SympholightScripting.Instance.BuildCommand( command.Pid, command.IsGetCommand, command.Payload ), manufacturerId, deviceId, subDeviceId );
        }
        /// <summary>
        /// Unlike the other Send overloads, this one passes the script's command object straight to
        /// the sender without rebuilding it, and both arguments must be non-null.
        /// </summary>
        public void Send( IRdmCommand command, IRdmDeviceId rdmDeviceId )
        {
            if ( command == null ) throw new ArgumentNullException( nameof(command) );
            if ( rdmDeviceId == null )
            {
                throw new ArgumentNullException( nameof(rdmDeviceId) );
            }
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            ( (IRdmCommandSender)SympholightScripting.Instance ).Send( command, rdmDeviceId );
        }
        /// <summary>
        /// The lookup uses the Id carried in the info object. A null result becomes
        /// RdmControllerNotFoundException, as in every GetController method here, so callers never
        /// receive a null controller.
        /// </summary>
        public IRdmController GetControllerByControllerInfo( IControllerInfo controllerInfo )
        {
            if ( controllerInfo == null ) throw new ArgumentNullException( nameof(controllerInfo) );
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            
            IRdmController controller = SympholightScripting.Instance.GetControllerById(controllerInfo.Id);
            if(controller!=null)
                return new RdmController( controller );

            throw new RdmControllerNotFoundException( "Controller not found" );
        }
        
        public IRdmController GetControllerByIp( string ipAddress )
        {
            // A null or empty string is rejected with an ArgumentException whose message is the
            // parameter name; any other string, valid address or not, goes to the lookup as it is.
            if ( ipAddress == null || ipAddress.Length == 0 ) throw new ArgumentException( nameof(ipAddress) );
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            IRdmController controller = SympholightScripting.Instance.GetControllerByIp(ipAddress);
            if(controller!=null)
                return new RdmController( controller );

            throw new RdmControllerNotFoundException( "Controller not found" );
        }
        
        public IRdmController GetControllerByIp( IPAddress ipAddress )
        {
            // Only null is rejected here; the parsed address goes to the instance's own IPAddress
            // lookup.
            if ( ipAddress == null ) throw new ArgumentNullException( nameof(ipAddress) );
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            IRdmController controller = SympholightScripting.Instance.GetControllerByIp(ipAddress);
            if(controller!=null)
                return new RdmController( controller );

            throw new RdmControllerNotFoundException( "Controller not found" );
        }
        
        public IRdmController GetControllerByDisplayName( string displayName )
        {
            if ( displayName == null ) throw new ArgumentNullException( nameof(displayName) );
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            IRdmController controller = SympholightScripting.Instance.GetControllerByDisplayName(displayName);
            if(controller!=null)
                return new RdmController( controller );

            throw new RdmControllerNotFoundException( "Controller not found" );
        }

        public IRdmController GetControllerById( Guid controllerId )
        {
            // Guid.Empty is rejected before the license check, so it never reaches the lookup.
            if ( controllerId == Guid.Empty ) throw new ArgumentException( "Id can not be empty" );
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            IRdmController controller = SympholightScripting.Instance.GetControllerById( controllerId );
            if(controller!=null)
                return new RdmController( controller );

            throw new RdmControllerNotFoundException( "Controller not found" );
        }
        
        public IRdmPort GetPortById( Guid controllerId, byte portIndex )
        {
            // portIndex is not range-checked: every byte value from 0 to 255 reaches the lookup,
            // and a null result surfaces as RdmPortNotFoundException.
            if ( controllerId == Guid.Empty ) throw new ArgumentException( "Id can not be empty" );
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            
            IRdmPort port = SympholightScripting.Instance.GetPortById( controllerId, portIndex );
            if(port!=null)
                return new RdmPort( port );

            throw new RdmPortNotFoundException( "Port not found" );
        }

        public IRdmPort GetPortByControllerInfo( IControllerInfo controllerInfo, byte portIndex )
        {
            // Same lookup as GetPortById, keyed by the Id inside the info object; an empty Guid is
            // not rejected on this path.
            if ( controllerInfo == null ) throw new ArgumentNullException( nameof(controllerInfo) );
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            
            IRdmPort port = SympholightScripting.Instance.GetPortById( controllerInfo.Id, portIndex );
            if(port!=null)
                return new RdmPort( port );

            throw new RdmPortNotFoundException( "Port not found" );
        }

        public IRdmPort GetPortByIp( string ip, byte portIndex )
        {
            // Only null is rejected; an empty string goes on to the lookup, unlike
            // GetPortByDisplayName.
            if ( ip == null ) throw new ArgumentNullException( nameof(ip) );
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );

            IRdmPort port = SympholightScripting.Instance.GetPortByIp( ip, portIndex );
            if(port!=null)
                return new RdmPort( port );

            throw new RdmPortNotFoundException( "Port not found" );
        }

        public IRdmPort GetPortByDisplayName( string controllerName, byte portIndex )
        {
            // string.IsNullOrEmpty makes an empty name fail too, and both cases are reported as
            // ArgumentNullException.
            if ( string.IsNullOrEmpty( controllerName ) ) throw new ArgumentNullException( nameof(controllerName) );
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );

            IRdmPort port = SympholightScripting.Instance.GetPortByDisplayName( controllerName, portIndex );
            if(port!=null)
                return new RdmPort( port );

            throw new RdmPortNotFoundException( "Port not found" );
        }

        public IRdmPort[] GetPortsByUniverseName( string universeName )
        {
            if ( string.IsNullOrEmpty( universeName ) ) throw new ArgumentNullException( nameof(universeName) );
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            IRdmPort[] ports = SympholightScripting.Instance.GetPortsByUniverseName( universeName );
            // The result holds one RdmPort wrapper per port the lookup returns, in the same order.
            IRdmPort[] retVal = new IRdmPort[ports.Length];

            int i = 0;
            foreach ( IRdmPort rdmPort in ports )
            {
                retVal[i] = new RdmPort( rdmPort );
                i++;
            }

            return retVal;
        }
        
        public IRdmDeviceId BuildDeviceId( ushort manufacturerId, uint deviceId, ushort subDeviceId )
        {
            // No range checks: any combination of IDs is packed into a new RdmDeviceId, with
            // subDeviceId stored as SubDeviceIndex.
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            return new RdmDeviceId()
                   {
                       ManufacturerId = manufacturerId,
                       DeviceId = deviceId,
                       SubDeviceIndex = subDeviceId
                   };
        }
        
        public IRdmPort[] GetPortsByUniverseId( Guid universeId )
        {
            // Rejects the empty Guid, then wraps ports exactly as GetPortsByUniverseName does.
            if ( Guid.Empty == universeId ) throw new ArgumentException( "Id can not be empty" );
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            IRdmPort[] ports = SympholightScripting.Instance.GetPortsByUniverseId(universeId);
            IRdmPort[] retVal = new IRdmPort[ports.Length];

            int i = 0;
            foreach ( IRdmPort rdmPort in ports )
            {
                retVal[i] = new RdmPort( rdmPort );
                i++;
            }

            return retVal;
        }

        public IRdmRootDevice GetRootDeviceByUid( ushort manufacturerId, uint deviceId )
        {
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            // The scripting instance is used through its IRdmRootDeviceProvider interface, and a
            // null result becomes RdmRootDeviceNotFoundException.
            IRdmRootDevice rootDevice = ( (IRdmRootDeviceProvider)SympholightScripting.Instance ).GetRootDeviceByUid( manufacturerId, deviceId );
            if(rootDevice!=null)
                return new RdmRootDevice( rootDevice );

            throw new RdmRootDeviceNotFoundException( "RdmRootDevice not found" );
        }

        public IRdmCommand BuildCommand( ushort pid, bool isGetCommand, byte[] payload )
        {
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            // The raw pid is stored as given, without the byte swap done by the RdmPid overload.
            return new RdmCommand( pid, isGetCommand, payload );
        }

        public IRdmCommand BuildCommand( RdmPid pid, bool isGetCommand, byte[] payload )
        {
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            // Turning the value into its two bytes, reversing them and reading them back swaps the
            // high and low byte whatever the host's byte order. For example, 0x0060 gives bytes 60
            // 00 on a little-endian host; reversed they are 00 60, which read back as 0x6000.
            byte[] buffer = BitConverter.GetBytes( (ushort)pid );
            Array.Reverse( buffer );
            return new RdmCommand( BitConverter.ToUInt16( buffer, 0 ), isGetCommand, payload );
        }
    }
}
