/*
 * Moves effect template files (.slet) between a per-user folder and archives. The folder is
 * resolved once in the constructor. ImportFromFile copies matching zip entries into that folder.
 * ExportToFile serializes templates into in-memory streams, keyed by unique file names, in the
 * caller's media dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torverex.Contracts.Internal;
using Ionic.Zip;

namespace SympholightCore.ShowManagement.Persistence.EffectTemplates
{
  internal class EffectTemplateManager
  {
    private readonly string _userTemplateLocation;
    private const string TempateFileExtension = ".slet";
    private static readonly string[] _effectTemplatesSubPath = { "Effect Templates" };

    public EffectTemplateManager(IPathHelper pathHelper)
    {
      _userTemplateLocation = pathHelper.GetPath(RootPathKind.User, VersionedPath.Local, _effectTemplatesSubPath);
    }

    public bool ImportFromFile(ZipFile zipFile)
    {
      // The folder is created on first import, so extraction never targets a missing directory.
      if (!Directory.Exists(_userTemplateLocation))
        Directory.CreateDirectory(_userTemplateLocation);

      foreach (var zipFileEntry in zipFile.Entries)
      {
          // The extension match is ordinal and case-sensitive, so "Glow.SLET" is ignored.
          if (zipFileEntry.FileName.EndsWith(TempateFileExtension, StringComparison.Ordinal))
          {
              // The whole entry path is sanitized, so "Templates/Glow.slet" becomes "Templates
              // Glow.slet" in the flat folder.
              var fileName = RemoveInvalidFileNameChars(zipFileEntry.FileName);
              var targetPath = Path.Combine(_userTemplateLocation, fileName);
              // An existing template with the same name is kept, and the entry is not extracted.
              if (File.Exists(targetPath))
              {
                continue;
              }
              using (var stream = new FileInfo(targetPath).Create())
              {
                zipFileEntry.Extract(stream);
              }
          }
      }
      // Returns true whether or not any entry was imported.
      return true;
    }

    private static string RemoveInvalidFileNameChars(string original)
    {
      var invalid = Path.GetInvalidFileNameChars();
      for (var i = 0; i < invalid.Length; i++)
      {
        original = original.Replace(invalid[i], ' ');
      }

      return original;
    }

    public void ExportToFile(IEnumerable<PersistentEffectTemplate> effectTemplates, ref Dictionary<string, Stream> media)
    {
      foreach (var t in effectTemplates)
      {
        MemoryStream memStream = new MemoryStream();
        t.SaveToXml(memStream);
        memStream.Seek(0, SeekOrigin.Begin);

        // Clashing names get a counter: a second "Glow" becomes "Glow(1).slet" and a third becomes
        // "Glow(2).slet". This also applies to keys other exporters already put in media.
        var filename = t.Name + TempateFileExtension;
        var i = 1;
        while (media.ContainsKey(filename))
        {
          filename = t.Name + "(" + i + ").slet";
          i++;
        }

        media.Add(filename, memStream);
      }
    }
  }
}
