namespace Torverex.Devices.Rdm.StateMachine
{
  using Torverex.Devices.Rdm.Logic;
  using Torverex.Devices.Rdm.Structs;

  /// <summary>
  /// State-context of the RDM discovery state machine
  /// </summary>
  internal sealed class RdmStateContext
  {
    /// <summary>
    /// The current state
    /// </summary>
    private RdmDiscoveryStateBase _currentDiscoveryStateBase;

    /// <summary>
    /// Gets the current state
    /// </summary>
    public RdmDiscoveryStateBase State
    {
      get { return _currentDiscoveryStateBase; }
    }

    /// <summary>
    /// Sets the current state
    /// </summary>
    public void SetState(RdmDiscoveryStateBase newStateBase)
    {
      _currentDiscoveryStateBase = newStateBase;
    }

    /// <summary>
    /// Executes the actions related to the current state
    /// </summary>
    public void ProcessState()
    {
      _currentDiscoveryStateBase?.ProcessState();
    }

    /// <summary>
    /// Analyzes the received RDM response based on the current state
    /// </summary>
    /// <param name="request">the RDM request</param>
    /// <param name="response">the RDM response</param>
    internal void HandleRdmResponse(RdmRequest request, RdmResponse response)
    {
      _currentDiscoveryStateBase?.HandleRdmResponse(request, response);
    }
  }
}
