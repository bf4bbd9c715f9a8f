using System;
using System.Collections.Generic;

namespace Torverex.Dali
{
  /// <summary>
  /// <see cref="System.EventArgs">Event arguments</see> for <see cref="TransitionsDictionary">transition dictionary</see>.
  /// </summary>
  internal sealed class JH : EventArgs
  {
    private readonly int id;
    private readonly List<object> dataList;

    /// <summary>
    /// Initializes a new instance of the <see cref="TransitionEventArgs"/> class.
    /// </summary>
    /// <param name="id"><see cref="Id"/> of the event arguments.</param>
    /// <param name="dataList"><see cref="DataList">Data</see> of which the data-type depends on the device.</param>
    public JH(int id, List<object> dataList = null)
    {
      this.id = id;
      // May be null when the event carries no data.
      this.dataList = dataList;
    }

    /// <summary>
    /// Event arguments id.
    /// </summary>
    public int Id
    {
      get
      {
        return this.id;
      }
    }

    /// <summary>
    /// Gets a list of devices physical properties, for example when an acknowledge is received
    /// a list of values is sent with the event to let it be processed.
    /// </summary>
    public List<object> DataList
    {
      get
      {
        return this.dataList;
      }
    }
  }
}
