/*
 * Turns an in-memory layout model into its persistable form, stamped with version 6.
 * SaveToPersistentModel passes each layout in order to SavePersistentLayout. That method sorts
 * elements by runtime type into item, image and label lists and copies every group. It also gives
 * each item a membership string with one column per non-wildcard group: '-' by default, 'X' where
 * the item belongs. An element-to-item index map connects group member indexes, which point into
 * layout.Elements, to positions in the item list. The SaveToPersistentElement overloads copy
 * single elements field by field.
 */
using System.Collections.Generic;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Arrangement;
using SympholightCore.ShowManagement.Persistence.LayoutModel;
using System.Text;

namespace SympholightCore.Arrangement
{
  public sealed class PersistentLayoutModelWriter : IPersistentModelWriter
  {
    /// <summary>
    /// Stamped on every saved model and reported by GetPersistentModelVersion.
    /// </summary>
    public const int PersistentModelVersion = 6;

    private readonly LayoutModel _layoutModel;

    public PersistentLayoutModelWriter(LayoutModel layoutModel)
    {
      _layoutModel = layoutModel;
    }

    public IPersistentModel SaveToPersistentModel()
    {
      var layoutModel = new PersistentLayoutModel { Version = PersistentModelVersion, Layouts = new List<PersistentLayout>() };

      // Layouts are written in their current order, one persistent layout each.
      for (var i = 0; i < _layoutModel.Layouts.Count; i++)
      {
        var layout = _layoutModel.Layouts[i];
        layoutModel.Layouts.Add(PersistentLayoutModelWriter.SavePersistentLayout(layout));
      }

      return layoutModel;
    }

    public static PersistentLayout SavePersistentLayout(Layout layout)
    {
      PersistentLayout layoutNew = new PersistentLayout
      {
        Name = layout.Name,
        ID = layout.ID,
        Dimensions = layout.Dimensions,
        UseCustomGridCellSize = layout.UseCustomGridCellSize,
        GridCellSizeX = layout.GridCellSizeX,
        GridCellSizeY = layout.GridCellSizeY,
        IsVisible = layout.IsVisible,
        IsLocked = layout.IsLocked,
        Items = new List<PersistentLayoutItem>(),
        Groups = new List<PersistentLayoutGroup>(),
        Images = new List<PersistentImage>(),
        Labels = new List<PersistentLabel>()
      };

    #region Items

      // Maps an element's position to its position in layoutNew.Items. Entries for images and
      // labels keep the default 0. They are never read, because the membership loop skips non-item
      // elements before looking up this map.
      var elementMappings = new int[layout.Elements.Count];
      for (var i = 0; i < layout.Elements.Count; i++)
      {
        LayoutElement element = layout.Elements[i];
        if (element is LayoutItem item)
        {
          layoutNew.Items.Add(SaveToPersistentElement(item));
          // The item was just appended, so Count - 1 is its index.
          elementMappings[i] = layoutNew.Items.Count - 1;
        }
        else if (element is LayoutImage image)
        {
          layoutNew.Images.Add(SaveToPersistentElement(image));
        }
        else if (element is LayoutLabel label)
        {
          layoutNew.Labels.Add(SaveToPersistentElement(label));
        }
      }
    #endregion

      // Only non-wildcard groups get a membership column, so this count sets the length of every
      // membership string.
      int groupCount = 0;
      for (var i = 0; i < layout.Groups.Count; i++)
      {
        if (!layout.Groups[i].IsWildcardGroup)
          groupCount++;
      }

      // Has one slot per saved item, in the same order as layoutNew.Items. When there are no
      // non-wildcard groups the slots stay null, and both later uses are guarded by groupCount >
      // 0.
      StringBuilder[] membershipBuilder = new StringBuilder[layoutNew.Items.Count];
      if (groupCount > 0)
      {
        string repeatString = new string('-', groupCount);
        for (var i = 0; i < membershipBuilder.Length; i++)
        {
          // Each string starts as groupCount dashes. An item in no group keeps all dashes.
          membershipBuilder[i] = new StringBuilder(repeatString, groupCount);
        }
      }

      // Column index; it advances only for non-wildcard groups.
      int membershipStringIndex = 0;
      // Every group, wildcard or not, is saved as a PersistentLayoutGroup; only non-wildcard
      // groups add membership marks. Example: groups [A, W (wildcard), B], elements [item, image,
      // item], A holds elements 0 and 2, B holds 2. That gives map [0, 0, 1] and strings "X-" and
      // "XX".
      for (var i = 0; i < layout.Groups.Count; i++)
      {
        LayoutGroup group = layout.Groups[i];

        // group.Items holds indexes into layout.Elements, not into Items. An index that points at
        // an image or label has no membership string and is skipped.
        if (!group.IsWildcardGroup && groupCount > 0)
        {
          for (var j = 0; j < group.Items.Count; j++)
          {
            int j2 = group.Items[j];
            if (!(layout.Elements[j2] is LayoutItem))
              continue;
            int j3 = elementMappings[j2];
            // An element listed twice in a group just writes the same 'X' again.
            membershipBuilder[j3][membershipStringIndex] = 'X';
          }
          // Moving on after each non-wildcard group makes column k match the k-th non-wildcard
          // group in Groups order.
          membershipStringIndex++;
        }

        PersistentLayoutGroup groupNew = new PersistentLayoutGroup
        {
          Name = group.Name,
          ID = group.ID,
          FunctionClass = group.FunctionClass.Name,
          IsWildcardGroup = group.IsWildcardGroup,
          IsVisible = group.IsVisible,
          IsLocked = group.IsLocked,
          IsEffectFrameAutoSize = group.IsEffectFrameAutoSize,
          EffectFramePosX = group.EffectFramePosX,
          EffectFramePosY = group.EffectFramePosY,
          EffectFramePosZ = group.EffectFramePosZ,
          EffectFrameSizeX = group.EffectFrameSizeX,
          EffectFrameSizeY = group.EffectFrameSizeY,
          EffectFrameSizeZ = group.EffectFrameSizeZ,
          EffectFrameRotX = group.EffectFrameRotX,
          EffectFrameRotY = group.EffectFrameRotY,
          EffectFrameRotZ = group.EffectFrameRotZ,
        };
        layoutNew.Groups.Add(groupNew);
      }

      if (groupCount > 0)
      {
        for (var i = 0; i < membershipBuilder.Length; i++)
        {
          // Index i matches because both arrays were filled in item order.
          layoutNew.Items[i].GroupMembership = membershipBuilder[i].ToString();
        }
      }
      return layoutNew;
    }

    /// <summary>
    /// The device is stored by ID only. Rotations are renamed: RotZ becomes Pan, RotY becomes Tilt
    /// and RotX becomes Roll. Visibility and lock state are saved as Preview and Locked.
    /// </summary>
    public static PersistentLayoutItem SaveToPersistentElement(LayoutItem layoutItem)
    {
      PersistentLayoutItem item = new PersistentLayoutItem
      {
        Device = layoutItem.Device.ID,

        PosX = layoutItem.PosX,
        PosY = layoutItem.PosY,
        PosZ = layoutItem.PosZ,

        Pan = layoutItem.RotZ,
        Tilt = layoutItem.RotY,
        Roll = layoutItem.RotX,

        ScaleX = layoutItem.ScaleX,
        ScaleY = layoutItem.ScaleY,
        ScaleZ = layoutItem.ScaleZ,

        Preview = layoutItem.IsVisible,
        Locked = layoutItem.IsLocked,
      };
      return item;
    }

    /// <summary>
    /// The image's Text is saved as Name and its ImageSource as ImageData. It uses the same
    /// rotation and Preview/Locked mapping as items.
    /// </summary>
    public static PersistentImage SaveToPersistentElement(LayoutImage layoutImage)
    {
      PersistentImage item = new PersistentImage()
      {
        Id = layoutImage.Id,
        Name = layoutImage.Text,
        PosX = layoutImage.PosX,
        PosY = layoutImage.PosY,
        Width = layoutImage.Width,
        Height = layoutImage.Height,
        Pan = layoutImage.RotZ,
        Tilt = layoutImage.RotY,
        Roll = layoutImage.RotX,
        Comment = layoutImage.Comment,
        ImageData = layoutImage.ImageSource,
        Preview = layoutImage.IsVisible,
        Locked = layoutImage.IsLocked
      };
      return item;
    }

    /// <summary>
    /// Colors are saved as HTML strings. Font stretch, style, weight and both alignments are saved
    /// as their ToString text.
    /// </summary>
    public static PersistentLabel SaveToPersistentElement(LayoutLabel layoutLabel)
    {
      PersistentLabel item = new PersistentLabel
      {
        Id = layoutLabel.Id,
        Pan = layoutLabel.RotZ,
        Tilt = layoutLabel.RotY,
        Roll = layoutLabel.RotX,
        BackgroundColor = layoutLabel.BackgroundColor.ToHtmlString(),
        Comment = layoutLabel.Comment,
        Font = layoutLabel.Font,
        FontSize = layoutLabel.FontSize,
        FontStretch = layoutLabel.FontStretch.ToString(),
        FontStyle = layoutLabel.FontStyle.ToString(),
        FontWeight = layoutLabel.FontWeight.ToString(),
        ForegroundColor = layoutLabel.ForegroundColor.ToHtmlString(),
        Height = layoutLabel.Height,
        Width = layoutLabel.Width,
        PosX = layoutLabel.PosX,
        PosY = layoutLabel.PosY,
        PosZ = layoutLabel.PosZ,
        Text = layoutLabel.Text,
        HorizontalAlignment = layoutLabel.HorizontalAlignment.ToString(),
        VerticalAlignment = layoutLabel.VerticalAlignment.ToString(),
        Preview = layoutLabel.IsVisible,
        Locked = layoutLabel.IsLocked,
      };
      return item;
    }

    /// <summary>
    /// Chooses the typed overload by runtime type and returns null for any other element kind.
    /// </summary>
    public static IPersistentLayoutElement SaveToPersistentElement(LayoutElement layoutElement)
    {
      if (layoutElement is LayoutItem item)
        return SaveToPersistentElement(item);
      else if (layoutElement is LayoutImage image)
        return SaveToPersistentElement(image);
      else if (layoutElement is LayoutLabel label)
        return SaveToPersistentElement(label);
      else
        return null;
    }

    /// <summary>
    /// These type and version queries describe the model pair this writer handles.
    /// </summary>
    public System.Type GetEditableModelType()
    {
      return typeof(LayoutModel);
    }

    public System.Type GetPersistentModelType()
    {
      return typeof(PersistentLayoutModel);
    }

    public int GetPersistentModelVersion()
    {
      return PersistentModelVersion;
    }
  }
}
