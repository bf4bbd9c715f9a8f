using System;

using Torverex.Contracts.Internal.Common;

namespace Torverex.Devices.ENet.Management
{
  internal interface ISymplConfigurationAdapter
  {
    /// <summary>
    /// The bool value reports the outcome of a save started by StartSaveConfiguration.
    /// </summary>
    event EventHandler<ValueEventArgs<bool>> SaveFinished;

    /// <summary>
    /// Starts save configuration process.
    /// </summary>
    /// <param name="forceFileUpload">If <c>true</c> will always upload files, even if upload is not required.</param>
    void StartSaveConfiguration(bool forceFileUpload);
  }
}
