using System;
using Torverex.OldRenderEngine.Engine;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects
{
  /// <summary>
  /// Fabrik für Farbkanal-Manager.
  /// </summary>
  public sealed class ColorChannelManagerFactory : ChannelManagerFactory
  {
    /// <summary>
    /// Erzeugt ein neues ColorChannelManagerFactory-Objekt.
    /// </summary>
    /// <param name="specManager">Verwaltung der Kanalspezifikationen.</param>
    public ColorChannelManagerFactory(ChannelSpecsManager specManager)
      : base(specManager, RgbFaderFuncSpec.Class)
    {
    }

    /// <summary>
    /// Erzeugt einen neuen Farbkanal-Manager.
    /// </summary>
    /// <param name="prefix">Präfix der Id.</param>
    /// <returns>
    /// Neu erzeugter Kanal-Manager.
    /// </returns>
    public override ChannelsManager CreateChannelManager(string prefix)
    {
      // The id gets ".Color" appended, so "X" becomes "X.Color".
      return new ColorChannelsManager(prefix + ".Color");
    }

    /// <summary>
    /// Erzeugt einen Live-Manager für den angegebenen Kanal-Manager.
    /// </summary>
    /// <param name="channelManager">Kanal-Manager.</param>
    /// <returns>
    /// Neu erzeugter Live-Manager.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="channelManager"/> ist <c>null</c>.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="channelManager"/> verwaltet keine Farbkanäle.
    /// </exception>
    public override IEngineModuleConfigUpdater CreateLiveManager(EngineModule channelManager)
    {
      // Only managers handling ProPhotoColor values can get a live manager; any other type throws
      // ArgumentException.
      if (channelManager == null)
        throw new ArgumentNullException("channelManager");

      GenericChannelsManager<ProPhotoColor> colorChannelsManager =
        channelManager as GenericChannelsManager<ProPhotoColor>;

      if (colorChannelsManager != null)
        return new LiveModelChannelsManager<ProPhotoColor>(SpecsManager, colorChannelsManager);

      throw new ArgumentException("The channel manager does not manage color channels.", "channelManager");
    }
  }
}
