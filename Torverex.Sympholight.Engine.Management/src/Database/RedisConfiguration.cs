/*
 * Writes a Redis server configuration file: a template from the resources, then a port line, then
 * a requirepass line when a password is set. Callers set Port and Password and then call
 * SaveConfiguration with a folder that already exists. The one-argument overload writes redis.conf
 * in that folder.
 */
using System;
using System.IO;

namespace Torverex.Sympholight.Engine.Management.Database
{
    internal class RedisConfiguration
    {
        public const string DefaultConfigFilename = "redis.conf";

        /// <summary>
        /// Per-user configuration folder under the roaming application data directory.
        /// </summary>
        public static readonly string DefaultPathNonService = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "torverex", "config");

        /// <summary>
        /// Machine-wide configuration folder under the common application data directory.
        /// RedisService looks for the Redis configuration here.
        /// </summary>
        public static readonly string DefaultPathService = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "torverex", "config");

        /// <summary>
        /// Written out as the port directive. It is 6379 unless a caller changes it.
        /// </summary>
        public int Port { get; set; } = 6379;

        public string? Password { get; set; }

        /// <param name="path">Configuration path</param>
        public void SaveConfiguration(string path)
        {
            SaveConfiguration(path, DefaultConfigFilename);
        }

        public void SaveConfiguration(string path, string filename)
        {
            // Both checks throw before anything on disk is touched. The folder must already exist,
            // because nothing here creates it.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                throw new ArgumentException(Properties.Resources.ArgumentExceptionInvalidOrNonExistentPath, nameof(path));
            }

            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentException(Properties.Resources.ArgumentExceptionFilenameIsNullOrEmpty, nameof(filename));
            }

            var filePath = Path.Combine(path, filename);

            if (File.Exists(filePath))
            {
                var attrs = File.GetAttributes(filePath);

                if (attrs.HasFlag(FileAttributes.Directory))
                {
                    filePath = Path.Combine(filePath, DefaultConfigFilename);
                }
                else
                {
                    // An existing file is removed so that the new one is created fresh.
                    File.Delete(filePath);
                }
            }

            using (var streamWriter = File.CreateText(filePath))
            {
                streamWriter.Write(Properties.Resources.RedisConfigurationTemplate);

                // Ends the template's last line so that the port directive starts on its own line.
                streamWriter.WriteLine();

                streamWriter.WriteLine($"port {Port}");

                // A null or empty password writes no requirepass line at all.
                if (!string.IsNullOrEmpty(Password))
                {
                    streamWriter.WriteLine(@"requirepass " + Password);
                }
            }
        }
    }
}
