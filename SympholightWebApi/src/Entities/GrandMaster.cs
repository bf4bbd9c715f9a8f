/*
 * Settable IGrandmaster holding one Opacity value, which starts at 0 unless given to the
 * constructor; no range is enforced here.
 */
using Torverex.Contracts;
using System.ComponentModel;

namespace SympholightWebApi.Entities
{
    public class GrandMaster : IGrandmaster
    {
        [ReadOnly(false)]
        public float Opacity { get; set; } = 0;

        public GrandMaster()
        {
        }

        public GrandMaster(float opacity)
        {
            Opacity = opacity;
        }
    }
}
