using System;
using Torverex.DistributedData;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Actions
{
  /// <summary>
  /// Objet de transfert client serveur représentant un <see cref="MainAction"/>
  /// </summary>
  public class MainActionInfo
  {
    /// <summary>
    /// Constructeur
    /// </summary>
    public MainActionInfo() { }

    /// <summary>
    /// Constructeur depuis une <see cref="MainAction"/>
    /// </summary>
    /// <param name="sequenceAction"></param>
    public MainActionInfo(MainAction sequenceAction)
    {
      // The action's Type string becomes the discriminator the JSON converter switches on.
      this.ObjectType = sequenceAction.Type;
      // Guid.Parse throws if the stored identifier is not a valid GUID string.
      this.Identifier = Guid.Parse(sequenceAction.Identifier);
      this.Position = sequenceAction.Position;
      this.Name = sequenceAction.Name;
      this.Description = sequenceAction.Description;
    }

    /// <summary>
    /// Type de l'objet (utilisé pour les conversions JSON)
    /// </summary>
    public string ObjectType { get; set; }

    /// <summary>
    /// Description de l'action
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// <inheritdoc cref="DistributedObject.Identifier" />
    /// </summary>
    public Guid Identifier { get; set; }

    /// <summary>
    /// <inheritdoc cref="DistributedObject.Name" />
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// <inheritdoc cref="DistributedObject.Position" />
    /// </summary>
    public int Position { get; set; }

    /// <summary>
    /// <inheritdoc cref="SequenceAction.ActionType" />
    /// </summary>
    public SequenceActionType? ActionType { get; set; }

    /// <summary>
    /// <inheritdoc cref="SequenceAction.SequenceIdentifier" />
    /// </summary>
    public Guid? SequenceIdentifier { get; set; }
  }
}
