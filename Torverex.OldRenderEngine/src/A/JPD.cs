/*
 * Samples a decoded video frame at a set of 2D points and writes one ProPhotoColor per point.
 * Position, size and ratio changes only mark the layout invalid, and a new video also swaps the
 * decoder. Prepare rebuilds the per-point byte offsets through CalculateLayout, chooses the frame
 * time from fps and the repeat flag, and asks the decoder for that frame. DoRender reads those
 * offsets, converts RGB or YUV 4:2:0 bytes to colours, and applies per-channel gamma and a black
 * threshold. syncRoot serialises decoder and layout access, while the volatile busy and destroying
 * flags let OnDestroy wait out a render before disposing the decoder.
 */
using System;
using System.IO;
using System.Threading;
using log4net;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.RenderEngine;
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Content.MediaLibrary;
using Torverex.Scripting.Compatibility;
using Torverex.OldRenderEngine.Effects.Engine;

namespace A
{
	/// <summary>
	/// Renders a video clip onto light points: Prepare picks and decodes the frame for the current
	/// time, DoRender samples it per point into the colour buffer.
	/// </summary>
	internal sealed class JPD : RenderEffectImpl<Vector2D, ProPhotoColor>
	{
		#region constructors
		public JPD(RuntimeContent ownerContent, Guid id, IValueBufferManager<ProPhotoColor> bufferManager, MediaManager mediaManager, object designTimeObjectIdentificator) : base(ownerContent, MediaVideoEffect.Type, id, bufferManager, designTimeObjectIdentificator)
		{
			// Kept for building a new decoder whenever OnInitializing or OnPropertyChanged
			// receives a video file.
			this.mediaManager = mediaManager;
		}
		#endregion

		#region debug
		private static readonly ILog log = LogManager.GetLogger(UWD.K(113), UWD.K(9410));
		private void UpdateDebugState()
		{
			debugCounter++;
			debugging = false;
		}
		#endregion // debug

		#region rendering
		public override void Prepare(long time, long length)
		{
			#region debug
			UpdateDebugState();
			if (debugging)
			{
				log.Debug(UWD.K(8642));
			}
			#endregion

			// Holding the lock keeps OnPropertyChanged and OnDestroy from replacing or disposing
			// the decoder while a frame is fetched.
			lock (syncRoot)
			{
				// Cleared first so every early return below leaves DoRender writing nothing for
				// this cycle.
				frameAvailable = false;

				// The decoder is null until a video file is assigned, and again after a still
				// image or null replaces it.
				if (decoder == null)
				{
					#region debug
					if (debugging)
					{
						log.Debug(UWD.K(8675));
					}
					#endregion
					return;
				}

				#region code
				// Marks the decoder as in use so OnDestroy keeps waiting until this is cleared.
				busy = true;

				// The layout is rebuilt lazily here; if CalculateLayout rejects the frame format,
				// layoutValid stays false and so does frameAvailable.
				if (!layoutValid)
				{
					CalculateLayout();
					#region debug
					if (debugging)
					{
						log.Debug(UWD.K(8744) + layoutValid.ToString());
					}
					#endregion // debug
				}

				// determine speed
				double fps = GetPropertyValue(MediaVideoEffect.PropertyFps);

				// determine video position
				long videoLength = decoder.GetLength(fps);
				#region debug
				if (debugging)
				{
					log.Debug(UWD.K(8823) + layoutValid.ToString() + UWD.K(8874) + fps.ToString() + UWD.K(8905) + videoLength.ToString());
				}
				#endregion

				// A length of zero or less leaves frameAvailable false, so DoRender outputs nothing for
				// this cycle.
				if (videoLength > 0L) // video has length
				{
					// A negative fps plays the clip backwards: the magnitude goes to the decoder
					// and the time is mirrored. With videoLength 1000 and time 1300 under repeat,
					// time wraps to 300 and is mirrored to 700.
					if (fps < 0d)
					{
						fps = -fps;
						if (time > videoLength)
						{
							if (GetPropertyValue(MediaVideoEffect.PropertyRepeat)) // allowed to repeat
							{
								time %= videoLength;
							}
							else // has ended
							{
								busy = false;
								#region debug
								if (debugging)
								{
									log.Debug(UWD.K(8932) + busy.ToString() + UWD.K(8981) + time.ToString() + UWD.K(8905) + videoLength.ToString());
								}
								#endregion // debug
								return;	// don't show the last frame again when the video has ended
							}
						}
						// At time 0 this requests videoLength, so reverse playback starts from the
						// end of the clip.
						time = (videoLength - time);
						#region debug
						if (debugging)
						{
							log.Debug(UWD.K(8994) + time.ToString() + UWD.K(8905) + videoLength.ToString());
						}
						#endregion // debug
					}
					else
					{
						// Only times strictly past the end are wrapped or stopped; a time equal to
						// videoLength reaches GetFrame unchanged.
						if (time > videoLength)
						{
							if (GetPropertyValue(MediaVideoEffect.PropertyRepeat))
							{
								time %= videoLength;
							}
							else // has ended
							{
								busy = false;
								#region debug
								if (debugging)
								{
									log.Debug(UWD.K(9027) + busy.ToString() + UWD.K(8981) + time.ToString() + UWD.K(8905) + videoLength.ToString());
								}
								#endregion // debug
								return;	// don't show the last frame again when the video has ended
							}
						}
					}
					#region debug
					if (debugging)
					{
						log.Debug(UWD.K(9076) + busy.ToString() + UWD.K(8981) + time.ToString() + UWD.K(8905) + videoLength.ToString());
					}
					#endregion // debug
					// Only a successful decode over a valid layout lets DoRender write colours; a failed
					// one blanks nothing and leaves the previous buffer contents in place.
					frameAvailable = decoder.GetFrame(time, fps, debugging) && layoutValid;
				}
				#region debug
				if (debugging)
				{
					log.Debug(UWD.K(9181) + time.ToString() + UWD.K(8905) + videoLength.ToString());
				}
				#endregion // debug
				// The early return for a missing decoder happens before busy is set, and both
				// end-of-video returns clear it themselves.
				busy = false;
				#endregion // code
			}
			#region debug
			if (debugging)
			{
				log.Debug(UWD.K(9260));
			}
			#endregion
		}

		/// <summary>
		/// Sets destroying first so DoRender stops starting new work, then waits for any render in
		/// progress to clear busy before disposing the decoder.
		/// </summary>
		protected override void OnDestroy()
		{
			destroying = true;
			// Polls every 10 ms; busy is volatile so a clear made on the render thread is seen
			// here.
			while (busy)
			{
				Thread.Sleep(10);
			}
			// Taking the lock also waits for a Prepare that still holds it.
			lock (syncRoot)
			{
				layoutValid = false;
				DisposeDecoder();
			}
			base.OnDestroy();
		}
		#endregion // rendering

		#region inits & updates
		protected override void OnInitializing(DesignTimeContentObject specification)
		{
			#region code
			base.OnInitializing(specification);
			gammaRed = GetPropertyValue(MediaVideoEffect.PropertyGammaRed);
			gammaGreen = GetPropertyValue(MediaVideoEffect.PropertyGammaGreen);
			gammaBlue = GetPropertyValue(MediaVideoEffect.PropertyGammaBlue);
			// Gamma lookup tables are rebuilt whenever a gamma property changes, so DoRender only reads
			// them.
			gammaTableRed = CreateGammaTable(gammaRed, GammaTableSteps);
			gammaTableGreen = CreateGammaTable(gammaGreen, GammaTableSteps);
			gammaTableBlue = CreateGammaTable(gammaBlue, GammaTableSteps);
			// The property is a percentage, so 10 becomes 0.1, which DoRender compares with the
			// mean of R, G and B.
			blackThreshold = GetPropertyValue(MediaVideoEffect.PropertyBlackThreshold) / 100d;
			blackThresholdEnabled = blackThreshold > 0d;
			IMediaLibraryVideoItemInternal video = specification.GetPropertyValue(MediaVideoEffect.PropertyVideo);
			// Anything other than a video file leaves the current decoder and video as they are.
			if ((video != null) && (video.Category == MediaFileType.VideoFile))
			{
				lock (syncRoot)
				{
					DisposeDecoder();
					this.video = video;
					// The second argument is whether a file exists at a fixed path.
					decoder = mediaManager.CreateVideoDecoder(video, File.Exists(UWD.K(9291)));
				}
			}
			#endregion
		}

		protected override void OnPropertyChanged(RuntimeProperty property)
		{
			base.OnPropertyChanged(property);

			// A new ratio only invalidates the layout; the next Prepare recomputes it.
			if (property.Description == AspectRatioAdaptable.PropertyRatio)
			{
				layoutValid = false;
				return;
			}

			#region code
			if (property.Description == MediaVideoEffect.PropertyVideo)
			{
				IMediaLibraryVideoItemInternal newVideo = property.Value as IMediaLibraryVideoItemInternal;
				if ((newVideo != null) && (newVideo.Category == MediaFileType.VideoFile))
				{
					lock (syncRoot)
					{
						// Reassigning the same item keeps the open decoder; a different one needs
						// a new layout because its dimensions may differ.
						if (video != newVideo)
						{
							layoutValid = false;
							frameAvailable = false;
							DisposeDecoder();
							video = newVideo;
							decoder = mediaManager.CreateVideoDecoder(newVideo, File.Exists(UWD.K(9291)));
						}
					}
				}
				else // new video file is a still image, or reset to null
				{
					// Without a decoder, Prepare returns early and DoRender outputs nothing until
					// a video file is set again.
					lock (syncRoot)
					{
						layoutValid = false;
						frameAvailable = false;
						DisposeDecoder();
					}
				}
				return;
			}
			if (property.Description == MediaVideoEffect.PropertyBlackThreshold)
			{
				blackThreshold = GetPropertyValue(MediaVideoEffect.PropertyBlackThreshold) / 100d;
				blackThresholdEnabled = blackThreshold > 0d;
				return;
			}
			if (property.Description == MediaVideoEffect.PropertyGammaRed)
			{
				gammaRed = GetPropertyValue(MediaVideoEffect.PropertyGammaRed);
				gammaTableRed = CreateGammaTable(gammaRed, GammaTableSteps);
				return;
			}
			if (property.Description == MediaVideoEffect.PropertyGammaGreen)
			{
				gammaGreen = GetPropertyValue(MediaVideoEffect.PropertyGammaGreen);
				gammaTableGreen = CreateGammaTable(gammaGreen, GammaTableSteps);
				return;
			}
			if (property.Description == MediaVideoEffect.PropertyGammaBlue)
			{
				gammaBlue = GetPropertyValue(MediaVideoEffect.PropertyGammaBlue);
				gammaTableBlue = CreateGammaTable(gammaBlue, GammaTableSteps);
				return;
			}
			#endregion // code
		}

		protected override void DoUpdateTargetPositions(Vector2D[] inputPoints)
		{
			this.inputPoints = inputPoints;
			// New point positions are mapped to pixels by the next Prepare.
			layoutValid = false;
		}

		protected override void DoUpdateSize(Vector2D newDestinationSize)
		{
			// A zero height gives Infinity, or NaN for 0/0; a NaN difference never exceeds
			// Epsilon, so the stored ratio is kept.
			double newRatio = newDestinationSize.X / newDestinationSize.Y;
			// double.Epsilon is the smallest positive double, so practically any change counts.
			if (Math.Abs(aspectRatio - newRatio) > double.Epsilon)
			{
				aspectRatio = newRatio;
				layoutValid = false;
			}
		}
		#endregion // inits & updates

		#region calcs
		protected override unsafe bool DoRender(long sourceStart, long destinationStart, int destinationDataOffset, IValueBuffer<ProPhotoColor> destinationBuffer)
		{
			// Checked before the lock; false tells the caller nothing was written.
			if ((frameAvailable == false) || destroying)
			{
				return false;
			}
			// Marks the decoder as in use so OnDestroy waits until this call ends.
			busy = true;

			#region debug
			string dms = string.Empty;
			#endregion // debug

			lock (syncRoot)
			fixed (ProPhotoColor* destinationPtr = destinationBuffer.Data)
			{
				#region debug
				dms = UWD.K(9332);
				#endregion // debug

				// The layout arrays hold one entry per point, so destination element i maps to
				// layout entry destinationDataOffset + i.
				fixed (uint* imagePtr = &pixelIndices[destinationDataOffset])
				{
					#region debug
					dms = UWD.K(9335);
					#endregion // debug
					// frameAvailable is checked again under the lock because a property change may
					// have cleared it after the first check.
					byte* buffer = (frameAvailable && (decoder != null)) ? decoder.FrameBuffer : null;
					if (buffer != null)
					{
						#region debug
						dms = UWD.K(9338);
						#endregion // debug
						for (int i = 0, count = destinationBuffer.Length; i < count; i++)
						{
							#region debug
							bool iamdebugging = debugging && (i >= 100) && (i < 105);
							#endregion // debug
							uint index = imagePtr[i];
							// uint.MaxValue marks a point outside the visible video area; such
							// points become transparent black below.
							if (index < uint.MaxValue)
							{
								if (decoder.ProducesRgbFrames)
								{
									// Each 4-byte RGB pixel stores blue first, so red is at +2,
									// green at +1 and blue at +0; the fourth byte is not read.
									destinationPtr[i].R = *(buffer + index + 2U) / 255F;
									destinationPtr[i].G = *(buffer + index + 1U) / 255F;
									destinationPtr[i].B = *(buffer + index + 0U) / 255F;
									destinationPtr[i].A = 1F;
								}
								else
								{
									// The chroma arrays are non-null only when CalculateLayout
									// built a YUV layout, which is also the only case where
									// ProducesRgbFrames is false.
									fixed (uint* firstPtr = &firstChromaIndices[destinationDataOffset], secondPtr = &secondChromaIndices[destinationDataOffset])
									{
										int y = *(buffer + index);
										int u = *(buffer + firstPtr[i]);
										int v = *(buffer + secondPtr[i]);
										// These are the BT.709 limited-range YUV to RGB
										// coefficients; Y=235 with U=V=128 gives about 254 on
										// every channel, and Y=16 gives 0.
										double c = (y - 16) * 1.164D;
										int d = u - 128;
										int e = v - 128;
										int r = (int)((c + (1.793D * e)));
										int g = (int)((c - (0.213D * d) - (0.533D * e)));
										int b = (int)((c + (2.112D * d)));
										int a;
										// This clamps each channel to 0..255 without branches: -r
										// >> 31 is all ones only for r > 0, so a = max(r, 0); then
										// (255 - a) >> 31 is all ones when a > 255, which OR-ed
										// with a and masked with 255 yields 255. So r=300 gives
										// 255, and r=-20 gives 0.
										a = -r >> 31 & r;
										destinationPtr[i].R = (((255 - a) >> 31 | a) & 255) / 255F;
										a = -g >> 31 & g;
										destinationPtr[i].G = (((255 - a) >> 31 | a) & 255) / 255F;
										a = -b >> 31 & b;
										destinationPtr[i].B = (((255 - a) >> 31 | a) & 255) / 255F;
										destinationPtr[i].A = 1F;
									}
								}

								// Gamma within 0.001 of 1 is treated as identity and skips the
								// table lookup.
								if (Math.Abs(gammaRed - 1d) > 0.001)
								{
									destinationPtr[i].R = GetGammaCorrectedValue(ref gammaTableRed, destinationPtr[i].R, gammaRed);
								}
								if (Math.Abs(gammaGreen - 1d) > 0.001)
								{
									destinationPtr[i].G = GetGammaCorrectedValue(ref gammaTableGreen, destinationPtr[i].G, gammaGreen);
								}
								if (Math.Abs(gammaBlue - 1d) > 0.001)
								{
									destinationPtr[i].B = GetGammaCorrectedValue(ref gammaTableBlue, destinationPtr[i].B, gammaBlue);
								}

								#region debug
								if (iamdebugging)
								{
									dms += UWD.K(9343) + destinationPtr[i].R.ToString() + UWD.K(9350) + destinationPtr[i].G.ToString() + UWD.K(9357) + destinationPtr[i].B.ToString() + UWD.K(9364);
								}
								#endregion // debug

								// The mean is taken after gamma, e.g. (0.05 + 0.10 + 0.12) / 3 =
								// 0.09 falls under a 0.1 threshold; dimmed points turn black but
								// keep alpha 1.
								if (blackThresholdEnabled && (((destinationPtr[i].R + destinationPtr[i].G + destinationPtr[i].B) / 3F) < blackThreshold))
								{
									destinationPtr[i].R = 0F;
									destinationPtr[i].G = 0F;
									destinationPtr[i].B = 0F;
									#region debug
									if (iamdebugging)
									{
										dms = dms + UWD.K(9369);
									}
									#endregion // debug
								}
							}
							else
							{
								// Alpha 0 distinguishes points outside the video from points
								// blacked out by the threshold.
								destinationPtr[i].R = 0F;
								destinationPtr[i].G = 0F;
								destinationPtr[i].B = 0F;
								destinationPtr[i].A = 0F;
								#region debug
								if (iamdebugging)
								{
									dms = dms + UWD.K(9343) + destinationPtr[i].R.ToString() + UWD.K(9350) + destinationPtr[i].G.ToString() + UWD.K(9357) + destinationPtr[i].B.ToString() + UWD.K(9364);
								}
								#endregion // debug
							}
						}
					}
				}
			}
			#region debug
			if (debugging)
			{
				log.Debug(dms);
			}
			#endregion // debug
			busy = false;
			// true is returned even when no frame buffer was available and nothing was written.
			return true;
		}
		#endregion // calcs

		private void DisposeDecoder()
		{
			// video is cleared with the decoder, so assigning the same item later still creates a
			// new decoder.
			if (decoder != null)
			{
				decoder.Dispose();
				decoder = null;
				video = null;
			}
		}

		/// <summary>
		/// Builds per-point byte offsets into the decoder's frame buffer; any mismatch returns
		/// early and leaves layoutValid false, which keeps frames from being shown.
		/// </summary>
		private void CalculateLayout()
		{
			if ((layoutValid == false) && (decoder != null) && (inputPoints != null))
			{
				// The encoded size must be known and must match what the decoder outputs, or the
				// offsets would address the wrong bytes.
				if ((video.EncodedWidth == 0) || (video.EncodedHeight == 0) || (video.EncodedWidth != decoder.Width) || (video.EncodedHeight != decoder.Height))
				{
					return;
				}

				int scaledWidth = video.Width, scaledHeight = video.Height;

				// A display size larger than the encoded one is shrunk by the larger ratio to fit.
				// For 1920x1080 over 1440x1080 the ratios are 1.333 and 1, so the result is
				// 1440x810.
				if ((video.Width > video.EncodedWidth) || (video.Height > video.EncodedHeight))
				{
					double scale1 = video.Width / ((double)video.EncodedWidth), scale2 = video.Height / ((double)video.EncodedHeight);
					double scale = ((scale2 > scale1) ? scale2 : scale1);
					scaledWidth = (int)(video.Width / scale);
					scaledHeight = (int)(video.Height / scale);
				}

				// Minus one so that a coordinate of 1 lands on the last pixel rather than past it.
				double renderWidth = scaledWidth - 1, renderHeight = scaledHeight - 1;
				// NPD.K receives the aspect ratio and may change renderWidth and renderHeight
				// through ref.
				NPD.K(this, aspectRatio, ref renderWidth, ref renderHeight);

				// Centres the render area in the scaled frame: scaled width 1440 and renderWidth
				// 1000 give offsetX (1439 - 1000) / 2 = 219.5.
				double offsetX = (scaledWidth - 1 - renderWidth) / 2D, offsetY = (scaledHeight - 1 - renderHeight) / 2D;

				uint videoWidth = (uint)decoder.Width;
				int pointCount = inputPoints.Length;
				pixelIndices = new uint[pointCount];

				// Room for up to three planes; GetImageLayout reports the actual count back
				// through ids.
				int ids = 3;
				int[] offsets = new int[ids];
				int[] strides = new int[ids];
				if (!decoder.GetImageLayout(out var format, ref ids, offsets, strides, out var vertical))
				{
					return;
				}

				if (decoder.ProducesRgbFrames)
				{
					// RGB must be a single packed plane with exactly 4 bytes per pixel per row,
					// since the index below ignores strides.
					if ((format != VideoLibraryImageFormat.RGB) || (ids != 1) || !vertical || (strides[0] != (videoWidth * 4)))
					{
						return;
					}

					firstChromaIndices = null;
					secondChromaIndices = null;
					for (int i = 0; i < pointCount; i++)
					{
						Vector2D p = inputPoints[i];
						uint x = (uint)Math.Round(offsetX + (p.X * renderWidth));
						// Y is flipped so that p.Y = 1 maps to the top row of the frame.
						uint y = (uint)Math.Round(offsetY + ((1D - p.Y) * renderHeight));
						if ((x < scaledWidth) && (y < scaledHeight))
						{
							// For x=10, y=2, width 1440 and offset 0 this is 4 * (2880 + 10) =
							// 11560.
							pixelIndices[i] = (4U * ((y * videoWidth) + x)) + (uint)offsets[0];
						}
						else
						{
							pixelIndices[i] = uint.MaxValue;
						}
					}
				}
				else
				{
					// Two planes when vertical (luma plus interleaved chroma), otherwise three
					// separate planes.
					if ((format != VideoLibraryImageFormat.YUV420) || ((vertical && (ids != 2)) || (!vertical && (ids != 3))))
					{
						return;
					}

					firstChromaIndices = new uint[pointCount];
					secondChromaIndices = new uint[pointCount];
					if (vertical)
					{
						for (int i = 0; i < pointCount; i++)
						{
							Vector2D p = inputPoints[i];
							uint x = (uint)Math.Round(offsetX + (p.X * renderWidth));
							uint y = (uint)Math.Round(offsetY + ((1D - p.Y) * renderHeight));
							if ((x < scaledWidth) && (y < scaledHeight))
							{
								pixelIndices[i] = ((uint)offsets[0] + (y * (uint)strides[0]) + x);
								// Chroma is interleaved with one byte pair per 2x2 luma block: for
								// x=7, y=5 the pair starts at offsets[1] + 2 * strides[1] + 6, and
								// the second byte follows at +7.
								firstChromaIndices[i] = ((uint)offsets[1] + (((y / 2U) * (uint)strides[1])) + (((uint)Math.Floor(x / 2D)) * 2U));
								secondChromaIndices[i] = firstChromaIndices[i] + 1U;
							}
							else
							{
								pixelIndices[i] = uint.MaxValue;
								firstChromaIndices[i] = uint.MaxValue;
								secondChromaIndices[i] = uint.MaxValue;
							}
						}
					}
					else
					{
						for (int i = 0; i < pointCount; i++)
						{
							Vector2D p = inputPoints[i];
							uint x = (uint)Math.Round(offsetX + (p.X * renderWidth));
							uint y = (uint)Math.Round(offsetY + ((1D - p.Y) * renderHeight));
							if ((x < scaledWidth) && (y < scaledHeight))
							{
								pixelIndices[i] = ((y * (uint)strides[0]) + x) + (uint)offsets[0];
								// Each chroma plane has half resolution in both directions: x=7,
								// y=5 reads offsets + 2 * stride + 3 in its own plane.
								firstChromaIndices[i] = (((y / 2U) * (uint)strides[1]) + (x / 2U)) + (uint)offsets[1];
								secondChromaIndices[i] = (((y / 2U) * (uint)strides[2]) + (x / 2U)) + (uint)offsets[2];
							}
							else
							{
								pixelIndices[i] = uint.MaxValue;
								firstChromaIndices[i] = uint.MaxValue;
								secondChromaIndices[i] = uint.MaxValue;
							}
						}
					}
				}

				// Reached only when the frame size, format, plane count and every point have been
				// handled.
				layoutValid = true;
			}
		}

		#region fields
		// guarded by syncRoot
		private readonly object syncRoot = new object();
		/// <summary>
		/// Set and cleared by both Prepare and DoRender without the lock.
		/// </summary>
		private volatile bool busy = false; // if true, then the rendering thread may be using the decoder, and thus, the decoder can't be disposed...
		private volatile bool destroying = false; // if true, no new work should be started...
		// safe to use by rendering thread
		private readonly MediaManager mediaManager;
		/// <summary>
		/// Set by Prepare and cleared by a video change; DoRender writes colours only while it is
		/// true.
		/// </summary>
		private bool frameAvailable = false;

		// guarded by external synchronization only
		private bool layoutValid = false;
		/// <summary>
		/// One entry per input point; uint.MaxValue marks a point outside the video area.
		/// </summary>
		private uint[] pixelIndices, firstChromaIndices, secondChromaIndices;
		private Vector2D[] inputPoints;
		private double gammaRed = 1d, gammaGreen = 1d, gammaBlue = 1d;
		/// <summary>
		/// aspectRatio starts at 0, so the first finite size passed to DoUpdateSize always
		/// invalidates the layout.
		/// </summary>
		private double aspectRatio = 0d, blackThreshold = 0d;
		private bool blackThresholdEnabled = false;
		private float[] gammaTableRed, gammaTableGreen, gammaTableBlue;
		private VideoDecoder decoder = null;
		private IMediaLibraryVideoItemInternal video = null;

		#region debug
		private bool debugging = false;
		private ulong debugCounter = 0UL;
		#endregion // debug
		#endregion // fields
	}
}
