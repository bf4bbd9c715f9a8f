namespace A
{
    /// <summary>
    /// Fixed list of ballast devices
    /// </summary>
    internal sealed class FixedDeviceQueue
    {
        /// <summary>
        /// Size is an upper bound only checked in Add; changing it does not trim the list until the
        /// next Add.
        /// </summary>
        private int size;
        private bool isEmpty;
        private readonly System.Collections.Generic.List<BX> devices = new System.Collections.Generic.List<BX>();
        private readonly object syncRoot = new object();

        /// <summary>
        /// Creates a fixed size device list
        /// </summary>
        /// <param name="size">Size</param>
        public FixedDeviceQueue(int size)
        { 
            IsEmpty = true; 
            Size = size; 
        }

        /// <summary>
        /// Number of items
        /// </summary>
        public int Count
        { 
            get { return devices.Count; } 
        }

        /// <summary>
        /// Queue size
        /// </summary>
        public int Size
        { 
            get { return size; } 
            set { size = value; } 
        }

        /// <summary>
        /// Flags whether this is empty
        /// </summary>
        public bool IsEmpty
        { 
            get { return isEmpty; } 
            private set { isEmpty = value; } 
        }

        /// <summary>
        /// Gets next device
        /// </summary>
        public BX Peek()
        { 
            // Peek reads under the lock and checks the list itself.
            lock (syncRoot)
            {
                if (devices.Count > 0)
                {
                    return devices[0];
                }
            }
            return null; 
        }

        /// <summary>
        /// Adds a new device
        /// </summary>
        /// <param name="device">Device to add</param>
        public void Add(BX device)
        { 
            if (device == null) 
            { 
                return; 
            } 
            lock (syncRoot) 
            { 
                // Uses > rather than >=, so the list can hold Size + 1 entries; the oldest are
                // disposed and dropped first.
                while (devices.Count > Size) 
                { 
                    devices[0]?.Dispose(); 
                    devices.RemoveAt(0); 
                } 
                // A queued entry for the same device is disposed and replaced in place, keeping
                // its position; IsEmpty does not change because the list was already non-empty.
                for (int num = devices.Count - 1; num >= 0; num--) 
                { 
                    BX existing = devices[num]; 
                    if (IsSameDevice(device, existing)) 
                    { 
                        devices[num]?.Dispose(); 
                        devices[num] = device; 
                        return; 
                    } 
                } 
                devices.Add(device); 
                IsEmpty = false; 
            } 
        }

        /// <summary>
        /// Removes next device
        /// </summary>
        /// <param name="device">The device to remove</param>
        /// <returns>True, when removed</returns>
        public bool TryDequeue(out BX device)
        { 
            device = null; 
            // Does not wait: if another thread holds the lock, this returns false at once even
            // when items are queued.
            if (System.Threading.Monitor.TryEnter(syncRoot)) 
            { 
                try 
                { 
                    if (devices.Count > 0) 
                    { 
                        device = devices[0]; 
                        devices.RemoveAt(0); 
                        IsEmpty = devices.Count == 0; 
                    } 
                } 
                finally		 
                { 
                    System.Threading.Monitor.Exit(syncRoot); 
                } 
                return device != null; 
            } 
            return false; 
        }

        private static bool IsSameDevice(BX device, BX other)
        { 
            // Entries with a null hu never match, so each such device is appended as a new entry.
            if (device.hu == null || other.hu == null) 
            { 
                return false; 
            } 
            return device.hu.K(other.hu); 
        }
    }
}
