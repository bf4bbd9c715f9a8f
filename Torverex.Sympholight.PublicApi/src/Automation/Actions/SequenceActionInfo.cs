using System;
using System.ComponentModel.DataAnnotations;
using Torverex.DistributedData;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Actions
{
  /// <summary>
  /// Objet de transfert client serveur représentant un <see cref="SequenceAction"/>
  /// </summary>
  public class SequenceActionInfo : MainActionInfo
  {
    /// <summary>
    /// Type de l'objet (utilisé pour les conversions JSON)
    /// </summary>
    public new const string ObjectType = nameof(SequenceAction);

    /// <summary>
    /// Constructeur par défaut
    /// </summary>
    public SequenceActionInfo() { base.ObjectType = ObjectType; }

    /// <summary>
    /// Constructeur depuis une <see cref="SequenceAction"/>
    /// </summary>
    /// <param name="sequenceAction"></param>
    public SequenceActionInfo(SequenceAction sequenceAction)
      : base(sequenceAction)
    {
      // Only set for sequence actions, so these nullable fields stay null on a plain
      // MainActionInfo.
      this.ActionType = sequenceAction.ActionType;
      this.SequenceIdentifier = sequenceAction.SequenceIdentifier;
    }
  }
}
