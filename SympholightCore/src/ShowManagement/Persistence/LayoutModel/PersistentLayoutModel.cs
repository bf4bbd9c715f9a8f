/*
 * Holds the saved layouts and upgrades them one version at a time from format 3 to 6. Each updater
 * checks that it got a layout model at its exact source version, edits that model in place and
 * stamps the next version; any other input is returned untouched. The 3-to-4 step gives layouts
 * fresh IDs and flips tilt and roll in 3D layouts. The 4-to-5 step makes layers, items, groups,
 * images and labels visible. The 5-to-6 step uses the system's device types to move RGBW fixtures
 * into RGBW fader groups and records each change in transfer records kept only in memory.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.OldRenderEngine;
using Torverex.OldRenderEngine.Rendering.Faders;

namespace SympholightCore.ShowManagement.Persistence.LayoutModel
{
    [Serializable]
    public sealed class PersistentLayoutModel : PersistentModel
    {
        public override string ModelDescription
        {
            get { return "Layouts"; }
        }

        /// <summary>
        /// Each layout is written as a Layout element inside a Layouts array element.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Layout")]
        public List<PersistentLayout> Layouts;

        /// <summary>
        /// Filled by the 5-to-6 updater with transfer records for the groups it changed; newer
        /// records are placed ahead of any array already set. Not written to XML.
        /// </summary>
        [XmlIgnore]
        public RgbwGroupTransferInfo[] RgbwMigrationInfo;

        /// <summary>
        /// IDs of devices whose type connects the RGB fader function class. The 5-to-6 updater
        /// builds this set from the system model, and it is not saved. A device can be in this set
        /// and in RgbwItems at the same time.
        /// </summary>
        [XmlIgnore]
        public HashSet<Guid> RgbItems;

        [XmlIgnore]
        public HashSet<Guid> RgbwItems;
    }

    sealed class PersistentLayoutModelUpdater3To4 : IPersistentModelUpdater
    {
        public Type GetPersistentModelType()
        {
            return typeof(PersistentLayoutModel);
        }

        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            return new List<Int32> { 3 }.AsReadOnly();
        }

        /// <summary>
        /// Every layout gets a new random ID, so IDs stored in version 3 are replaced. In layouts
        /// with Dimensions 3 that have items, tilt and roll change sign, e.g. a tilt of 30 becomes
        /// -30. Pan and positions are kept.
        /// </summary>
        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            var updatedLayoutModel = previousModel as PersistentLayoutModel;
            // Returns the input unchanged, version included, when it is not a layout model or not
            // at version 3, so a second run has no further effect.
            if (updatedLayoutModel == null || previousModel.Version != 3) return previousModel;
            updatedLayoutModel.Version = 4;
            foreach (var layout in updatedLayoutModel.Layouts)
            {
                layout.ID = Guid.NewGuid();
                if (layout.Dimensions != 3 || layout.Items == null) continue;
                foreach (var item in layout.Items)
                {
                    item.Tilt = -item.Tilt;
                    item.Roll = -item.Roll;
                }
            }

            return updatedLayoutModel;
        }
    }

    sealed class PersistentLayoutModelUpdater4To5 : IPersistentModelUpdater
    {
        public Type GetPersistentModelType()
        {
            return typeof(PersistentLayoutModel);
        }

        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            return new List<Int32> { 4 }.AsReadOnly();
        }

        /// <summary>
        /// Sets the visible layer mask to images, labels and layout on every layout. It turns on
        /// Preview for items, images and labels and IsVisible for groups, whatever they held
        /// before.
        /// </summary>
        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            var updatedLayoutModel = previousModel as PersistentLayoutModel;
            if (updatedLayoutModel == null || previousModel.Version != 4) return previousModel;

            updatedLayoutModel.Version = 5;

            foreach (var layout in updatedLayoutModel.Layouts)
            {
                layout.IsVisible = LayoutRootLayers.Images | LayoutRootLayers.Labels | LayoutRootLayers.Layout;
                // Indexes into Items, Groups, Images and Labels directly, so all four lists must
                // be non-null for each layout at this version.
                for (int i = 0; i < layout.Items.Count; i++)
                {
                    var item = layout.Items[i];
                    item.Preview = true;
                }
                for (int i = 0; i < layout.Groups.Count; i++)
                {
                    var group = layout.Groups[i];
                    group.IsVisible = true;
                }
                for (int i = 0; i < layout.Images.Count; i++)
                {
                    var image = layout.Images[i];
                    image.Preview = true;
                }
                for (int i = 0; i < layout.Labels.Count; i++)
                {
                    var label = layout.Labels[i];
                    label.Preview = true;
                }
            }
            return updatedLayoutModel;
        }
    }

    class PersistentLayoutModelUpdater5To6 : IPersistentModelUpdater
    {
        /// <summary>
        /// Needs the system model because RGB or RGBW capability comes from each device's type, not
        /// from the layout data.
        /// </summary>
        public PersistentLayoutModelUpdater5To6(ISystemModel systemModel)
        {
            _systemModel = systemModel;
        }

        readonly ISystemModel _systemModel;

        public Type GetPersistentModelType()
        {
            return typeof(PersistentLayoutModel);
        }

        public ReadOnlyCollection<int> GetSupportedPreviousVersions()
        {
            return new List<Int32> { 5 }.AsReadOnly();
        }

        /// <summary>
        /// Classifies devices first, then fixes wildcard groups, then splits explicit groups. The
        /// version is raised to 6 only after both steps, so an exception leaves it at 5.
        /// </summary>
        public IPersistentModel UpdateModel(IPersistentModel previousModel, IList<IPersistentModel> allModels)
        {
            var updatedLayoutModel = previousModel as PersistentLayoutModel;
            if (updatedLayoutModel == null || previousModel.Version != 5) return previousModel;

            // Both sets are rebuilt from scratch on each run, so a classification from an earlier
            // call is discarded.
            updatedLayoutModel.RgbItems = new HashSet<Guid>();
            updatedLayoutModel.RgbwItems = new HashSet<Guid>();
            foreach (var device in _systemModel.Devices)
            {
                // A device whose type connects both function classes goes into both sets, and
                // later counts as both an RGB fixture and an RGBW fixture.
                if (device.Type.ConnectedFunctionClasses.Contains(RgbFaderFuncSpec.Class))
                    updatedLayoutModel.RgbItems.Add(device.ID);

                if (device.Type.ConnectedFunctionClasses.Contains(RgbwFaderFuncSpec.Class))
                    updatedLayoutModel.RgbwItems.Add(device.ID);
            }

            EnsureRgbwWildcardGroups(updatedLayoutModel);

            MoveRgbwFixturesToRgbwGroups(updatedLayoutModel);
                        
            updatedLayoutModel.Version = 6;

            return updatedLayoutModel;
        }

        /// <summary>
        /// For each layout, makes sure there is a wildcard group for the RGBW fader class when the
        /// layout holds RGBW fixtures. It scans the layout for RGBW fixtures, RGB fixtures, an RGBW
        /// wildcard group, and the first RGB wildcard group together with its index. Nothing
        /// happens when no device in the system is RGBW.
        /// </summary>
        static void EnsureRgbwWildcardGroups(PersistentLayoutModel layoutModel)
        {
            if (layoutModel.RgbwItems.Count > 0)
            {
                foreach (var layout in layoutModel.Layouts)
                {
                    var hasRgbwFixture = false;
                    foreach (var item in layout.Items)
                    {
                        if (layoutModel.RgbwItems.Contains(item.Device))
                        {
                            hasRgbwFixture = true;
                            break;
                        }
                    }

                    var hasRgbFixture = false;
                    foreach (var item in layout.Items)
                    {
                        if (layoutModel.RgbItems.Contains(item.Device))
                        {
                            hasRgbFixture = true;
                            break;
                        }
                    }

                    var hasRgbwGroup = false;
                    foreach (var group in layout.Groups)
                    {
                        if (group.IsWildcardGroup && group.FunctionClass.Equals(RgbwFaderFuncSpec.Class.Name))
                        {
                            hasRgbwGroup = true;
                            break;
                        }
                    }

                    // Only the first RGB wildcard group is taken, and its index decides where a
                    // new RGBW group goes.
                    PersistentLayoutGroup rgbGroup = null;
                    int rgbGroupIndex = -1;
                    for (int i = 0; i < layout.Groups.Count; i++)
                    {
                        var group = layout.Groups[i];
                        if (group.IsWildcardGroup && group.FunctionClass.Equals(RgbFaderFuncSpec.Class.Name))
                        {
                            rgbGroup = group;
                            rgbGroupIndex = i;
                            break;
                        }
                    }

                    // Applies when the layout has RGBW fixtures, no RGB fixtures, no RGBW wildcard
                    // and an RGB wildcard. In that case the existing RGB wildcard is switched to
                    // the RGBW class in place instead of adding another group.
                    if (!hasRgbFixture && rgbGroup != null && hasRgbwFixture && !hasRgbwGroup)
                    {
                        rgbGroup.FunctionClass = RgbwFaderFuncSpec.Class.Name;
                        // Only this exact name is replaced; any other name is kept.
                        if (rgbGroup.Name == "All Color Faders")
                        {
                            rgbGroup.Name = LayoutManager.AllDmxColorXFixturesName;
                        }
                        // One true entry per layout item, e.g. 4 items give true, true, true,
                        // true. The record is placed ahead of any earlier records.
                        var isRgbwByGroupIndex = new List<bool>();
                        for (int i = 0; i < layout.Items.Count; i++)
                        {
                            isRgbwByGroupIndex.Add(true);
                        }
                        var migrations = new List<RgbwGroupTransferInfo>();
                        migrations.Add(new RgbwGroupTransferInfo { OldGroup = rgbGroup, IsRgbwByGroupIndex = isRgbwByGroupIndex });
                        if (layoutModel.RgbwMigrationInfo != null)
                        {
                            migrations.AddRange(layoutModel.RgbwMigrationInfo);
                        }
                        layoutModel.RgbwMigrationInfo = migrations.ToArray();
                    }
                    else if (hasRgbwFixture && !hasRgbwGroup)
                    {
                        // Reached when RGBW fixtures exist without an RGBW wildcard and the
                        // in-place conversion did not apply, e.g. the layout also holds RGB
                        // fixtures or has no RGB wildcard. The new wildcard goes right after the
                        // RGB wildcard, or first when there is none.
                        var grp = new PersistentLayoutGroup
                        {
                            FunctionClass = RgbwFaderFuncSpec.Class.Name,
                            ID = Guid.NewGuid(),
                            Name = LayoutManager.AllDmxColorXFixturesName,
                            IsWildcardGroup = true,
                            IsLocked = false,
                            IsVisible = true,
                        };
                        if (rgbGroupIndex > -1)
                        {
                            layout.Groups.Insert(rgbGroupIndex + 1, grp);
                        }
                        else
                        {
                            layout.Groups.Insert(0, grp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For every layout, matches each fixture's GroupMembership string against the non-wildcard
        /// groups by position. Where RGBW fixtures sit in a group, it either switches that group to
        /// the RGBW class or adds a companion RGBW group and moves them there. Membership strings
        /// are then padded with '-' for the added groups, and the transfer records are collected
        /// into RgbwMigrationInfo.
        /// </summary>
        static unsafe void MoveRgbwFixturesToRgbwGroups(PersistentLayoutModel layoutModel)
        {
            if (layoutModel.RgbwItems.Count == 0) return;

            // fixture migration
            var migrations = new List<RgbwGroupTransferInfo>();

            foreach (var layout in layoutModel.Layouts)
            {
                // Position i in GroupMembership is matched to the i-th non-wildcard group in
                // Groups order. Wildcard groups are skipped and get no record.
                var groupMigrations = layout.Groups
                    .Where(g => !g.IsWildcardGroup)
                    .Select(g => new RgbwGroupTransferInfo { OldGroup = g })
                    .ToArray();
                // Grows by one for each companion group added below, and so always gives the next
                // free membership position.
                var origGroupLen = groupMigrations.Length;

                var rgbwFixtures = new List<PersistentLayoutItem>();
                var rgbFixtures = new List<PersistentLayoutItem>();
                for (int i = 0; i < groupMigrations.Length; i++)
                {
                    var migration = groupMigrations[i];
                    migration.OldGroupIndex = i;
                    migration.IsRgbwByGroupIndex = new List<bool>();
                }

                // RGBW fixtures are kept only if they are marked in at least one group. Every
                // other fixture, even one with empty membership, goes into rgbFixtures. Each 'X'
                // also adds true or false to that group's IsRgbwByGroupIndex, in item order.
                for (int index = 0; index < layout.Items.Count; index++)
                {
                    var item = layout.Items[index];
                    if (layoutModel.RgbwItems.Contains(item.Device))
                    {
                        if (!string.IsNullOrEmpty(item.GroupMembership))
                        {
                            var hasMigration = false;
                            // Pins the string so it can be read through a pointer. The loop stops
                            // at the shorter of the string and the group count, so characters past
                            // the last group are ignored.
                            fixed (char* membership = item.GroupMembership)
                            {
                                var m = Math.Min(groupMigrations.Length, item.GroupMembership.Length);
                                for (int i = 0; i < m; i++)
                                {
                                    // for each group add this item to the list of rgbw fixtures
                                    if (membership[i] == 'X')
                                    {
                                        groupMigrations[i].IsRgbwByGroupIndex.Add(true);
                                        hasMigration = true;
                                    }
                                }
                            }
                            if (hasMigration)
                            {
                                rgbwFixtures.Add(item);
                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(item.GroupMembership))
                        {
                            fixed (char* membership = item.GroupMembership)
                            {
                                var m = Math.Min(groupMigrations.Length, item.GroupMembership.Length);
                                for (int i = 0; i < m; i++)
                                {
                                    if (membership[i] == 'X')
                                    {
                                        groupMigrations[i].IsRgbwByGroupIndex.Add(false);
                                    }
                                }
                            }
                        }
                        rgbFixtures.Add(item);
                    }
                }

                // Layouts with no marked RGBW fixture get no changes and no records.
                if (rgbwFixtures.Count > 0)
                {
                    for (int i = 0; i < groupMigrations.Length; i++)
                    {
                        var migration = groupMigrations[i];
                        // now go through the list of items and groups and put them all into their respective groups
                        for (var j = 0; j < rgbFixtures.Count; j++)
                        {
                            var fixture = rgbFixtures[j];
                            var membership = fixture.GroupMembership;
                            // RGB fixtures may have a null or short membership, so both cases are
                            // checked. RGBW fixtures in this list always have a non-empty string.
                            if (membership != null && membership.Length > i && membership[i] == 'X')
                            {
                                migration.RgbItems.Add(fixture);
                            }
                        }

                        for (var j = 0; j < rgbwFixtures.Count; j++)
                        {
                            var fixture = rgbwFixtures[j];
                            var membership = fixture.GroupMembership;
                            if (membership.Length > i && membership[i] == 'X')
                            {
                                migration.RgbwItems.Add(fixture);
                            }
                        }
                        
                        // now add the group for this one
                        if (migration.RgbwItems.Count > 0)
                        {
                            // A group holding only RGBW fixtures becomes an RGBW group in place. A
                            // mixed group keeps its RGB members and gets a new RGBW group appended
                            // to Groups, named after it with " (RGBW)" added and with the same
                            // lock and visibility.
                            if (migration.RgbItems.Count == 0)
                            {
                                migration.OldGroup.FunctionClass = RgbwFaderFuncSpec.Class.Name;
                            }
                            else
                            {
                                migration.NewGroup = new PersistentLayoutGroup
                                {
                                    FunctionClass = RgbwFaderFuncSpec.Class.Name,
                                    ID = Guid.NewGuid(),
                                    Name = migration.OldGroup.Name + " (RGBW)",
                                    IsWildcardGroup = false,
                                    IsLocked = migration.OldGroup.IsLocked,
                                    IsVisible = migration.OldGroup.IsVisible,
                                };
                                // With 3 non-wildcard groups, the first companion group gets
                                // membership index 3 and the next one gets 4.
                                migration.NewGroupIndex = origGroupLen;
                                origGroupLen++;

                                layout.Groups.Add(migration.NewGroup);
                            }
                        }
                    }

                    // Holds one '-' per companion group added in this layout. It is empty when
                    // groups were only converted in place.
                    var groupMembershipGap = new string('-', origGroupLen - groupMigrations.Length);
                    for (int i = 0; i < groupMigrations.Length; i++)
                    {
                        var migration = groupMigrations[i];
                        for (var j = 0; j < migration.RgbItems.Count; j++)
                        {
                            migration.RgbItems[j].GroupMembership += groupMembershipGap;
                        }
                        for (var j = 0; j < migration.RgbwItems.Count; j++)
                        {
                            var fixture = migration.RgbwItems[j];
                            // Trace with 3 groups and one companion group for group 1 at index 3:
                            // membership -X- gets the gap and becomes -X--, then index 3 is set
                            // and index 1 cleared, giving ---X. The move is skipped when the
                            // padded string is shorter than origGroupLen.
                            var membershipBuilder = new StringBuilder(fixture.GroupMembership,origGroupLen);
                            membershipBuilder.Append(groupMembershipGap);
                            if (migration.NewGroup != null && membershipBuilder.Length >= origGroupLen)
                            {
                                membershipBuilder[migration.NewGroupIndex] = 'X';
                                membershipBuilder[migration.OldGroupIndex] = '-';
                            }
                            fixture.GroupMembership = membershipBuilder.ToString();
                        }
                    }
                    migrations.AddRange(groupMigrations);
                }
            }

            // This run's records come first, followed by any records already present, such as
            // those from EnsureRgbwWildcardGroups.
            if (migrations.Count > 0)
            {
                if (layoutModel.RgbwMigrationInfo != null)
                {
                    migrations.AddRange(layoutModel.RgbwMigrationInfo);
                }
                layoutModel.RgbwMigrationInfo = migrations.ToArray();
            }
        }
    }

    /// <summary>
    /// Records how one group was handled during the RGBW migration. NewGroup stays null when the
    /// group was converted in place or left as it was. OldGroupIndex and NewGroupIndex are
    /// positions in the membership string. IsRgbwByGroupIndex holds one flag per marked fixture in
    /// item order, true for RGBW. RgbItems and RgbwItems list the group's fixtures by kind.
    /// </summary>
    public class RgbwGroupTransferInfo
    {
        public PersistentLayoutGroup OldGroup;
        public PersistentLayoutGroup NewGroup;
        public int OldGroupIndex;
        public int NewGroupIndex;
        public List<bool> IsRgbwByGroupIndex;
        public readonly List<PersistentLayoutItem> RgbItems = new List<PersistentLayoutItem>();
        public readonly List<PersistentLayoutItem> RgbwItems = new List<PersistentLayoutItem>();
    }
}
