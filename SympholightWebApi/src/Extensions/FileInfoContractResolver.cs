using System;

using Microsoft.Extensions.FileProviders;

using Newtonsoft.Json.Serialization;

namespace SympholightWebApi.Extensions
{
    /// <summary>
    /// Writes the file entries of a user storage listing as objects (name, length, dates, whether
    /// a directory). A directory entry of the physical file provider also enumerates its own
    /// contents, and would otherwise be written as a nameless array of them.
    /// </summary>
    internal class FileInfoContractResolver : DefaultContractResolver
    {
        protected override JsonContract CreateContract(Type objectType)
        {
            if (typeof(IFileInfo).IsAssignableFrom(objectType))
            {
                return CreateObjectContract(objectType);
            }

            return base.CreateContract(objectType);
        }
    }
}
