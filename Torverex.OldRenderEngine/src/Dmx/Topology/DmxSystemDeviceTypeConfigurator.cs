/*
 * Builds the DMX layout of a grid device type. It creates one DMX bus interface on the target,
 * sets the target's layout descriptor, then walks the grid cell by cell and creates one bus
 * function per addressed cell. The mirror, horizontal and snake flags set the walk order. Each
 * cell's DMX start channel either counts up from headChannels by funcElementFootprint in walk
 * order or, when customPatch is given, is looked up by x and then y. Each function also gets a 2D
 * position centred on the grid.
 */
using System;
using System.Collections.Generic;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Dmx.Topology
{
	public static class DmxSystemDeviceTypeConfigurator
	{
		public static void Configure (ISystemDeviceType target,
		                              DeviceFunctionType functionType,
		                              int rows, int columns,
		                              double rowPitch, double columnPitch, double depth,
		                              bool snakeMode,
		                              bool horizontal,
		                              bool mirrorX, bool mirrorY,
		                              uint funcElementFootprint,
		                              DmxChannelMapping addressMapping,
		                              DeviceFunctionChannelDescriptor channelDescriptor,
		                              uint headChannels,
		                              uint footprint,
									  Dictionary<int, Dictionary<int, int>> customPatch,
									  bool isCustomFixture)
		{
			// The bus interface's footprint attribute carries the whole device footprint, cast to
			// int.
			var hederDescriptor = new IntegerAttributeDescriptor (DmxSlaveBusInterface.Footprint, AttributeDescriptions.Empty, (int)footprint);
			var busInterface = target.CreateBusInterface (DmxSlaveBusInterface.Type, "DMX-Interface", new IDeviceFunctionClass[] { functionType.FunctionClass }, new AttributeDescriptorBase[] { hederDescriptor }, "DMX");

			var headIndex = headChannels;			

			// These offsets centre the grid on the origin: with 3 columns at pitch 10, the first
			// column sits at -10 and the last at +10.
			var mappingXY = new Vector2D ( -((columns - 1) * columnPitch / 2.0), -((rows - 1) * rowPitch / 2.0));

			// mirrorY == mirroring the entire device respective to the bus, not respective to the display. So if the hardware mapping is mirrored, the user wants it mirroring back...

			int columnFinish, columnStart, columnStep, horizontalStart, horizontalFinish, horizontalStep;
			// mirrorY reverses the column order and mirrorX the row order; each axis gets a start,
			// an end and a step of +1 or -1.
			if (mirrorY) {
				columnStart = (columns - 1);
				columnFinish = 0;
				columnStep = -1;
			} else {
				columnStart = 0;
				columnFinish = (columns - 1);
				columnStep = 1;
			}				
			
			int rowStart, horStart, horStep, rowFinish, horFinish, rowStep; 
			if (mirrorX) {
				horizontalStart = (rows - 1);
				horizontalFinish = 0;
				horizontalStep = -1;
			} else {
				horizontalStart = 0;
				horizontalFinish = (rows - 1);
				horizontalStep = 1;
			}

			// When horizontal, the inner loop runs along columns (x) and the outer loop steps
			// through rows (y); otherwise the roles swap. Whatever the orientation, the inner
			// range is held in the row* variables and the outer range in the hor* variables.
			if (horizontal) {
				rowStart = columnStart;
				rowFinish = columnFinish;
				rowStep = columnStep;
				horStart = horizontalStart;
				horFinish = horizontalFinish;
				horStep = horizontalStep;
			} else {
				rowStart = horizontalStart;
				rowFinish = horizontalFinish;
				rowStep = horizontalStep;
				horStart = columnStart;
				horFinish = columnFinish;
				horStep = columnStep;
			}


			var xyColumStart = horStart;
			var columnNumber = 0;
			var reverseOrderCol = false;

			var mapping = new Vector2D (columnPitch, rowPitch);
			var isDreamscreenInGeniusMountingsFixture = target.Manufacturer.Contains("GENIUS LED") || target.Name.Contains("GENIUS LED");

			// Total extents are pitch times count. The flag is set when the manufacturer or name
			// contains a fixed marker string.
			target.LayoutDescriptor = new LayoutDescriptor (columns, rows, 1, columnPitch, rowPitch, depth, (columnPitch * columns), (rowPitch * rows), depth, isDreamscreenInGeniusMountingsFixture, isCustomFixture);

			// Both loops stop only when the index equals its end value, so they rely on rows and
			// columns being at least one.
			while (true)
			{
				int column;
				int row;
				int step;
				// In snake mode every second line is walked backwards. With 3 columns, 2 rows,
				// horizontal, no mirroring, headChannels 0 and footprint 3: (0,0)=0, (1,0)=3,
				// (2,0)=6, then (2,1)=9, (1,1)=12, (0,1)=15.
				if (snakeMode && reverseOrderCol)
				{
					column = rowFinish;
					row = rowStart;
					step = -rowStep;
				}
				else
				{
					column = rowStart;
					// row holds the inner loop's end value, not a row index.
					row = rowFinish;
					step = rowStep;
				}
				for (var j = column;; j += step)
				{
					int x;
					int y;
					if (horizontal) { 
						x = j;
						y = xyColumStart;
					} else {
						x = xyColumStart;
						y = j;
					}

					var faderIndex = (int)headIndex;
					// With a custom patch, the address comes only from customPatch[x][y] plus
					// headChannels, and headIndex never advances. A missing x or y, or a negative
					// entry, leaves -1, so no function is created for that cell.
					if (customPatch != null)
					{
						faderIndex = -1;

						Dictionary<int, int> patch;
						if (customPatch.TryGetValue(x, out patch))
						{
							int patchedIndex;
							if (patch.TryGetValue(y, out patchedIndex))
							{
								if (patchedIndex >= 0)
								{
									faderIndex = patchedIndex + (int)headChannels;
								}
							}
						}
					}
					else
					{
						// Each cell takes the current headIndex and moves it on by
						// funcElementFootprint, giving headChannels, headChannels + footprint and
						// so on in walk order.
						headIndex = headIndex + funcElementFootprint;
					}


					if (faderIndex >= 0)
					{
						// Modules are numbered from 1 over created functions only, so skipped
						// cells leave no gaps in the names. y is flipped so that y = 0 is the top
						// line: with 3 rows at pitch 1, y = 0 lands at -1 + 2 = 1.
						busInterface.CreateFunction(string.Format("Module {0}", ++columnNumber), functionType, new DmxFunctionAddressDescriptor((uint)faderIndex, funcElementFootprint), addressMapping, channelDescriptor, new DeviceFunction2DMapping(mappingXY.X + x * columnPitch, mappingXY.Y + (rows - 1 - y) * rowPitch, mapping.X, mapping.Y, x, y)); 
					}


					if (j == row)
					{
						break;
					}
				}
				if (xyColumStart == horFinish)
				{
					break;
				}
				xyColumStart = xyColumStart + horStep;
				reverseOrderCol = !reverseOrderCol;
			}
		}
	}
}
