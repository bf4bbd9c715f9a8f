using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;

namespace Torverex.DistributedData.NetCore
{
  /// <summary>
  /// The configuration overlay of a service: a JSON file in the user data directory (for example "/mnt/data/MyService.json") that holds the
  /// settings written remotely through the distributed data pool.
  /// </summary>
  public sealed class DistributedDataConfigurationSource : IConfigurationSource
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DistributedDataConfigurationSource"/> class.
    /// </summary>
    /// <param name="directoryPath">The writable directory of the file.</param>
    /// <param name="fileName">The name of the file.</param>
    public DistributedDataConfigurationSource(string directoryPath, string fileName)
    {
      DirectoryPath = directoryPath;
      FileName = fileName;
    }

    /// <summary>
    /// Gets the directory of the file.
    /// </summary>
    public string DirectoryPath { get; }

    /// <summary>
    /// Gets the name of the file.
    /// </summary>
    public string FileName { get; }

    /// <inheritdoc />
    public IConfigurationProvider Build(IConfigurationBuilder builder) => new DistributedDataConfigurationProvider(DirectoryPath, FileName);
  }

  /// <summary>
  /// Reads the configuration overlay file and writes the settings received from the pool back to it.
  /// </summary>
  public sealed class DistributedDataConfigurationProvider : ConfigurationProvider
  {
    private readonly object fileLock = new object();

    /// <summary>
    /// Initializes a new instance of the <see cref="DistributedDataConfigurationProvider"/> class.
    /// </summary>
    /// <param name="directoryPath">The writable directory of the file.</param>
    /// <param name="fileName">The name of the file.</param>
    public DistributedDataConfigurationProvider(string directoryPath, string fileName)
    {
      FilePath = Path.Combine(directoryPath, fileName);
    }

    /// <summary>
    /// Gets the path of the overlay file.
    /// </summary>
    public string FilePath { get; }

    /// <inheritdoc />
    public override void Load()
    {
      var data = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);

      lock (fileLock)
      {
        try
        {
          if (File.Exists(FilePath))
          {
            using var document = JsonDocument.Parse(File.ReadAllText(FilePath), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            Flatten(document.RootElement, null, data);
          }
        }
        catch (Exception)
        {
          // A damaged file is kept as it is and gives no settings.
        }
      }

      Data = data;
    }

    /// <summary>
    /// Sets an option received from the pool and stores it in the file.
    /// </summary>
    /// <param name="optionKey">The key, for example "Scheduler:IsEnabled".</param>
    /// <param name="asList">Whether the values form a list ("Key:0", "Key:1", …) or the first value is the value of the key.</param>
    /// <param name="values">The values; no value removes the key.</param>
    public void UpdateFromPool(string optionKey, bool asList, string?[] values)
    {
      values ??= Array.Empty<string>();

      lock (fileLock)
      {
        // the key and everything below it is replaced
        foreach (var key in Data.Keys.Where(k => string.Equals(k, optionKey, StringComparison.OrdinalIgnoreCase) || k.StartsWith(optionKey + ConfigurationPath.KeyDelimiter, StringComparison.OrdinalIgnoreCase)).ToList())
        {
          Data.Remove(key);
        }

        if (asList)
        {
          for (var n = 0; n < values.Length; n++)
          {
            Data[$"{optionKey}{ConfigurationPath.KeyDelimiter}{n}"] = values[n];
          }
        }
        else if (values.Length > 0)
        {
          Data[optionKey] = values[0];
        }

        WriteFile();
      }

      OnReload();
    }

    /// <summary>
    /// Removes all settings received from the pool.
    /// </summary>
    public void ResetFromPool()
    {
      lock (fileLock)
      {
        Data.Clear();
        WriteFile();
      }

      OnReload();
    }

    private void WriteFile()
    {
      try
      {
        var root = new JsonObject();
        foreach (var (key, value) in Data.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase))
        {
          var parts = key.Split(ConfigurationPath.KeyDelimiter);
          var node = root;
          for (var i = 0; i < parts.Length - 1; i++)
          {
            if (node[parts[i]] is not JsonObject child)
            {
              child = new JsonObject();
              node[parts[i]] = child;
            }
            node = child;
          }
          node[parts[^1]] = value;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
      }
      catch (Exception)
      {
        // The settings stay in effect; the file keeps its former content.
      }
    }

    private static void Flatten(JsonElement element, string? prefix, IDictionary<string, string?> data)
    {
      switch (element.ValueKind)
      {
        case JsonValueKind.Object:
          foreach (var property in element.EnumerateObject())
          {
            Flatten(property.Value, prefix == null ? property.Name : ConfigurationPath.Combine(prefix, property.Name), data);
          }
          break;

        case JsonValueKind.Array:
          var index = 0;
          foreach (var item in element.EnumerateArray())
          {
            Flatten(item, ConfigurationPath.Combine(prefix ?? string.Empty, index.ToString(System.Globalization.CultureInfo.InvariantCulture)), data);
            index++;
          }
          break;

        case JsonValueKind.Null:
          if (prefix != null)
          {
            data[prefix] = null;
          }
          break;

        default:
          if (prefix != null)
          {
            data[prefix] = element.ValueKind == JsonValueKind.String ? element.GetString() : element.GetRawText();
          }
          break;
      }
    }
  }
}
