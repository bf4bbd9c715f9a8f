/*
 * Holds width, height and bit rate for encoding as plain settable values; the parameterless
 * constructor starts at 1280 by 720 with bit rate 8000, and the other constructor stores all three
 * without checking them.
 */
using Torverex.Contracts.Content;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Api {
    internal sealed class EncodingParameters : IEncodingParameters {

		public EncodingParameters() {

			Width = 1280;
			Height = 720;
			BitRate = 8000;

		}

		public EncodingParameters(int width, int height, int bitRate) {

			Width = width;
			Height = height;
			BitRate = bitRate;

		}

        #region IEncodingParameters Members

        public int Width { get; set; }

        public int Height { get; set; }

        public int BitRate { get; set; }

        #endregion

    }
}
