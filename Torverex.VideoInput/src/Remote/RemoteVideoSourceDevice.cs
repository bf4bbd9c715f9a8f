/*
 * Wraps a library storage item as a remote video source device. Identity, enabled state, frame
 * buffer and frame-buffer events are forwarded to the item. Playback state is cached here. Play,
 * Pause and Stop are serialized under one lock and change the cache only when the library call
 * succeeds, and the cache is re-read from the item after an enable change. Dispose disposes the
 * item on the first call only, and once disposed the device reads as disabled and ignores enable
 * writes.
 */
using System;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Torverex.VideoInput.Contracts.Enums;
using IVideoCaptureFormat = Torverex.VideoInput.Contracts.IVideoCaptureFormat;

namespace Torverex.VideoInput.Remote
{
	internal abstract class RemoteVideoSourceDevice : IRemoteVideoSourceDevice, IDisposable
	{
		protected readonly IVideoInputLibraryStorageItem _storageItem;
		protected readonly object _criticalSectionLock = new object();
		private bool _isDisposed;
		/// <summary>
		/// Cached state, changed only by Play, Pause, Stop and OnEnabledChanged; it is not
		/// refreshed from the library otherwise.
		/// </summary>
		private VideoSourcePlaybackState _playbackState;

		protected RemoteVideoSourceDevice(IVideoInputLibraryStorageItem storageItem)
		{
			if (storageItem == null)
				throw new ArgumentNullException("storageItem");
			_storageItem = storageItem;
		}
		#region IDisposable members
		public void Dispose()
		{
			// The flag is set before taking the lock, so a repeated Dispose returns at once
			// without waiting.
			if (_isDisposed == false)
			{
				_isDisposed = true;
				lock (_criticalSectionLock)
				{
					IVideoInputLibraryStorageItem disposableStorageItem = _storageItem;
					if (disposableStorageItem != null)
						disposableStorageItem.Dispose();
				}
			}
		}
		#endregion
		#region IRemoteVideoSourceDevice members
		public string Identifier { get { return _storageItem.Id; } }
		public IVideoCaptureFormat CaptureFormat
		{
			get
			{
				IVideoCaptureDeviceStorageItem captureDeviceStorageItem = _storageItem as IVideoCaptureDeviceStorageItem;
				// Combines the storage item's frame Size with the refresh rate and pixel format of
				// its CaptureFormat.
				if (captureDeviceStorageItem != null)
					return new RemoteVideoCaptureFormat(captureDeviceStorageItem.Size, captureDeviceStorageItem.CaptureFormat.RefreshRate, captureDeviceStorageItem.CaptureFormat.PixelFormat);
				else if (_storageItem is IVideoNetworkStreamStorageItem)
					throw new NotImplementedException("WebcamStreamDevice.CaptureFormat.get");
				throw new NotImplementedException("VideoSourceDevice.CaptureFormat.get");
			}
		}
		public VideoSourcePlaybackState PlaybackState { get { return _playbackState; } private set { _playbackState = value; } }
		public bool Enabled
		{
			// After disposal this reads false whatever the storage item reports.
			get { return _storageItem.Enabled && _isDisposed == false; }
			set
			{
				// Writes after disposal and writes that match the item's current state are
				// ignored. OnEnabledChanged runs only after a real change.
				if (_isDisposed == false && value != _storageItem.Enabled)
				{
					_storageItem.Enabled = value;
					OnEnabledChanged(value);
				}
			}
		}
		public string Name { get { return _storageItem.Name; } }
		public unsafe byte* FrameBuffer { get { return _storageItem.FrameBuffer; } }
		/// <summary>
		/// Handlers are attached straight to the storage item and not stored here, so they stay on
		/// the item whatever this wrapper does.
		/// </summary>
		public event EventHandler FrameBufferChanged { add { _storageItem.FrameBufferChanged += value; } remove { _storageItem.FrameBufferChanged -= value; } }
		public event EventHandler FrameBufferChanging { add { _storageItem.FrameBufferChanging += value; } remove { _storageItem.FrameBufferChanging -= value; } }
		public bool Play()
		{
			lock (_criticalSectionLock)
			{
				// Asking for the state already cached returns false without calling the library.
				// For example, Play while Playing returns false. A failed library call also
				// returns false and leaves the cache unchanged.
				if (PlaybackState != VideoSourcePlaybackState.Playing)
				{
					var resultValue = _storageItem.Play();
					if (resultValue)
						PlaybackState = VideoSourcePlaybackState.Playing;
					return resultValue;
				}
			}
			return false;
		}
		public bool Pause()
		{
			lock (_criticalSectionLock)
			{
				if (PlaybackState != VideoSourcePlaybackState.Paused)
				{
					var resultValue = _storageItem.Pause();
					if (resultValue)
						PlaybackState = VideoSourcePlaybackState.Paused;
					return resultValue;
				}
			}
			return false;
		}
		public bool Stop()
		{
			lock (_criticalSectionLock)
			{
				if (PlaybackState != VideoSourcePlaybackState.Stopped)
				{
					var resultValue = _storageItem.Stop();
					if (resultValue)
						PlaybackState = VideoSourcePlaybackState.Stopped;
					return resultValue;
				}
			}
			return false;
		}

		/// <summary>
		/// Re-reads playback state from the storage item, because enabling or disabling can change
		/// it outside Play, Pause and Stop.
		/// </summary>
		protected virtual void OnEnabledChanged(bool newEnabledState) { PlaybackState = _storageItem.PlaybackState; }
		#endregion
	}
}
