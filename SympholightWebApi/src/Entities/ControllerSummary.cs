/*
 * Plain holder of controller counts, split by online state and project membership. Every count
 * defaults to 0 and is set by whoever builds the summary; ReadOnly only informs metadata
 * consumers.
 */
using System.ComponentModel;

namespace SympholightWebApi.Entities
{
    public class ControllerSummary
    {
        [ReadOnly(true)]
        public int Online { get; set; }

        [ReadOnly(true)]
        public int OnlineInProject { get; set; }

        [ReadOnly(true)]
        public int OfflineInProject { get; set; }

        [ReadOnly(true)]
        public int Total { get; set; }

        [ReadOnly(true)]
        public int TotalInProject { get; set; }
    }
}
