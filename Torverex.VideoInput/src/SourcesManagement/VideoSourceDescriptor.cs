using System;
using Torverex.VideoInput.Contracts.SourcesManagement;
using Torverex.VideoInput.LibraryWrapper;

namespace Torverex.VideoInput.SourcesManagement
{
    /// <summary>
    /// Names a video source by its display name and identifier. Descriptors with the same
    /// identifier are equal.
    /// </summary>
    internal class VideoSourceDescriptor : IVideoSourceDescriptor, IEquatable<IVideoSourceDescriptor>
    {
        #region Constructors

        public VideoSourceDescriptor(string name, string identifier)
        {
            Name = name;
            Identifier = identifier;
        }

        public VideoSourceDescriptor(IVideoSource source)
            : this(source?.Name, source?.Identifier)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
        }

        #endregion

        #region Properties

        public string Name { get; }

        public string Identifier { get; }

        #endregion

        #region Methods

        public bool Equals(IVideoSourceDescriptor other)
        {
            return other != null && string.Equals(Identifier, other.Identifier);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IVideoSourceDescriptor);
        }

        public override int GetHashCode()
        {
            return Identifier?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion
    }
}
