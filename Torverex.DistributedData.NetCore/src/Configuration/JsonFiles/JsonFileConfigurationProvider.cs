using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace Configuration.JsonFiles
{
  /// <summary>
  /// Defines a <see cref="ConfigurationProvider"/> implementation that
  /// persists any changes to the configuration to a file.
  /// </summary>
  internal sealed class JsonFileConfigurationProvider : ConfigurationProvider, IDisposable
  {
    private readonly object fileLock;
    private readonly System.Threading.Timer saveTimer;
    private readonly string directoryPath;
    private readonly string filePath;
    private volatile bool changed;

    /// <summary>
    /// Initializes a new instance of the <see cref="JsonFileConfigurationProvider"/>
    /// class using the specified writable directory and file name as target.
    /// </summary>
    /// <param name="baseDirectoryPath">The writable directory path where the configuration file is stored.</param>
    /// <param name="fileName">The name of the configuration file.</param>
    public JsonFileConfigurationProvider(string baseDirectoryPath, string fileName)
    {
      fileLock = new object();
      directoryPath = Path.Combine(baseDirectoryPath, ".dd.test");
      filePath = Path.Combine(directoryPath, fileName);

      // The first save runs ten seconds after construction and then every ten seconds; a tick only
      // writes when a change is pending.
      saveTimer = new System.Threading.Timer(OnSaveTimerEllapsed, null, 10000, 10000);

      if (File.Exists(filePath))
      {
        // Try to parse an existing file. It may happen that the file was manually
        // mangled due to an aborted write operation or due to tampering from a user.
        try
        {
          using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
          // Blocks on the async call because constructors cannot await; on any parse failure the
          // data stays empty and the file is left untouched.
          Data = JsonSerializer.DeserializeAsync<Dictionary<string, string>>(fileStream).Result;
        }
        catch (Exception)
        {
          // NOOP: Simply keep the file if it is damaged.
        }
      }
    }

    /// <summary>
    /// Releases all resources used by this instance.
    /// </summary>
    public void Dispose()
    {
      // The timer is disposed before the final write so the shutdown save does not race a
      // timer-driven save on the same file.
      saveTimer.Dispose();

      WriteFile();
    }

    /// <summary>
    /// Handles the source and setting change for a configuration section.
    /// </summary>
    /// <param name="prefix">The prefix to update.</param>
    /// <param name="enforce">Specifies whether the old prefix is to be removed.</param>
    /// <param name="values">The new value collection.</param>
    public void UpdateConfigurationSection(string prefix, bool enforce, string[] values)
    {
      // A null list is treated like an empty one, so with enforce it clears the list and without
      // it it removes the value.
      values ??= Array.Empty<string>();

      bool hasChanged;

      lock (fileLock)
      {
        // Collect old values.
        var oldValues = new Dictionary<string, string>();

        // Ordinal matching takes the plain prefix key and its "Foo:0" style children only.
        foreach ((string existingKey, string existingValue) in Data)
        {
          if (string.Equals(existingKey, prefix, StringComparison.Ordinal) || existingKey.StartsWith(prefix + ConfigurationPath.KeyDelimiter, StringComparison.Ordinal))
            oldValues.Add(existingKey, existingValue);
        }

        if (enforce)
        {
          // A differing number of values already counts as a change.
          hasChanged = values.Length != oldValues.Count;

          // Remove the old list.
          Data.Remove(prefix);

          // Update the new list while tracking changes.
          for (int n = 0; n < values.Length; n++)
          {
            // List entries use the configuration index form, such as "Prefix:0", "Prefix:1".
            string existingKey = $"{prefix}{ConfigurationPath.KeyDelimiter}{n}";

            if (!oldValues.TryGetValue(existingKey, out string? existingValue) || existingValue != values[n])
            {
              hasChanged = true;

              Data[existingKey] = values[n];
            }
          }

          // Remove all remaining keys.
          for (int n = values.Length; n < oldValues.Count; n++)
          {
            Data.Remove($"{prefix}{ConfigurationPath.KeyDelimiter}{n}");
          }
        }
        else
        {
          // The interpretation is that the value at least exists now and
          // that the list structure should no longer be kept, if any.
          string? firstValue = values.FirstOrDefault();

          oldValues.TryGetValue(prefix, out string? oldValue);
          // Only the plain prefix key is compared, so turning a list into a single equal value is
          // not reported as a change.
          hasChanged = oldValue != firstValue;

          foreach (string existingKey in oldValues.Keys)
            Data.Remove(existingKey);

          if (firstValue != null)
            Data[prefix] = firstValue;
        }
      }

      if (hasChanged)
      {
        // Setting the flag only marks the data dirty; the actual write happens on the next timer
        // tick or on dispose.
        changed = true;

        // Notifies configuration consumers outside the lock so their callbacks cannot run while
        // the lock is held.
        OnReload();
      }
    }

    /// <summary>
    /// Removes all values from the configuration except those that are
    /// relevant to the distributed data pool functionality.
    /// </summary>
    public void NormalizeConfigurationData()
    {
      bool hasChanged = false;

      lock (fileLock)
      {
        // Iterates a snapshot because removing from the dictionary while enumerating it would
        // throw.
        var copyOfData = new Dictionary<string, string>(Data);

        foreach (string key in copyOfData.Keys)
        {
          // Only keys for the data pool and its logging provider survive; everything else is
          // dropped from memory and from the next saved file.
          if (key.StartsWith("Torverex.DistributedData", StringComparison.Ordinal) || key.StartsWith("Logging.DistributedData", StringComparison.Ordinal))
            continue;

          Data.Remove(key);
          hasChanged = true;
        }
      }

      if (hasChanged)
      {
        changed = true;

        OnReload();
      }
    }

    /// <summary>
    /// Called when the save timer has ellapsed.
    /// </summary>
    /// <param name="state">The user-supplied state object, if any.</param>
    private void OnSaveTimerEllapsed(object? state)
    {
      if (changed)
      {
        WriteFile();
      }
    }

    /// <summary>
    /// Serializes the in-memory configuration in JSON format and
    /// store it as the configuration file.
    /// </summary>
    private void WriteFile()
    {
      try
      {
        Directory.CreateDirectory(directoryPath);

        // FileMode.Create truncates the existing file first, so a failed write can leave it
        // partial or empty.
        using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read);

        // Serializing under the lock keeps updates from changing the dictionary mid-write.
        lock (fileLock)
        {
          JsonSerializer.SerializeAsync(fileStream, Data, new JsonSerializerOptions() { WriteIndented = true }).Wait();
        }

        // Cleared only after a successful write, so a failed save is retried on the next tick.
        changed = false;
      }
      catch (Exception)
      {
        // NOOP: Simply keep the old file if writing failed for whatever reason.
      }
    }
  }
}
