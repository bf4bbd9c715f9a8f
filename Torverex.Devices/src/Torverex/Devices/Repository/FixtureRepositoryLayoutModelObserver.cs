/*
 * Mirrors layout changes onto stored fixtures: moved elements get new arrangements, and group
 * membership changes set the fixture's layout id and add or remove a group id. Elements are
 * addressed by index into the layout's element list, and each fixture is looked up by the string
 * form of its element's GUID; elements without a stored fixture are skipped. Each handler commits
 * the fixture repository once at the end, and only when at least one fixture changed. Group
 * additions and removals are forwarded to the item handlers with the group's whole item list.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.TypeDefinitions;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Repository;

namespace Torverex.Devices.Repository
{
    public class FixtureRepositoryLayoutModelObserver : LayoutModelObserver
    {
        private readonly FixtureRepository symplFixtureRepository;
        private readonly RepositoryUniverseMapping symplRepositoryUniverseMapping;

        public FixtureRepositoryLayoutModelObserver (LayoutModel layoutModel) : base (layoutModel)
        {
            // Both collaborators come from the container, and a missing one throws at once.
            symplFixtureRepository = IoC.Get<FixtureRepository>();
            if (symplFixtureRepository == null)
            {
                throw new ArgumentNullException ("repositoryaccessor");
            }

            symplRepositoryUniverseMapping = IoC.Get<RepositoryUniverseMapping>();
            if (symplRepositoryUniverseMapping == null)
            {
                throw new ArgumentNullException ("symplrepositoryuniversemapping");
            }
        }

        /// <summary>
        /// Empties the fixture repository when all layouts are cleared.
        /// </summary>
        protected override void OnLayoutsCleared()
        {
            symplFixtureRepository.Clear();
        }

        /// <summary>
        /// affectedItems are indexes into layout.Elements; each matching fixture's arrangement is
        /// rebuilt from the element's position, scale and rotation.
        /// </summary>
        protected override void OnElementsMoved (Arrangement.Layout layout, IList<int> affectedItems)
        {
            bool pendingChanges = false;
            foreach (int index in affectedItems)
            {
                LayoutElement layoutElement = layout.Elements [index];
                string fxtrId = RepositoryIdHelper.GetIdentifierStringFromGuid (layoutElement.Id);
                if (symplFixtureRepository.TryGet (fxtrId, out Fixture fixture))
                {
                    fixture.Arrangement =
                        new LayoutItemArrangement (layoutElement.PosX, layoutElement.PosY, layoutElement.PosZ,
                            layoutElement.ScaleX, layoutElement.ScaleY, layoutElement.ScaleZ, layoutElement.RotX,
                            layoutElement.RotY, layoutElement.RotZ);
                    pendingChanges = true;
                }
            }

            if (pendingChanges)
            {
                symplFixtureRepository.CommitPendingChanges();
            }
        }

        protected override void OnLayoutGroupAdded (LayoutGroup layoutGroup)
        {
            // Null or empty item lists are skipped, so an empty group causes no lookups and no
            // commit.
            if (layoutGroup.Items != null && layoutGroup.Items.Count > 0)
            {
                OnItemsAddedToGroup (layoutGroup, layoutGroup.Items);
            }
        }

        protected override void OnLayoutGroupRemoved (LayoutGroup layoutGroup)
        {
            if (layoutGroup.Items != null && layoutGroup.Items.Count > 0)
            {
                OnItemsRemovedFromGroup (layoutGroup, layoutGroup.Items);
            }
        }

        /// <summary>
        /// Items are boxed element indices, and anything that is not an int is ignored. Layout and
        /// group ids are the numeric form of their GUIDs, computed once before the loop. Besides
        /// getting the group id, each fixture is set to this group's layout and its arrangement
        /// refreshed, so a fixture joining a group carries its current placement.
        /// </summary>
        protected override void OnItemsAddedToGroup (LayoutGroup group, System.Collections.IList newItems)
        {
            bool pendingChanges = false;
            long layoutId = RepositoryIdHelper.GetIdentifierFromGuid (group.Layout.ID);
            long groupId = RepositoryIdHelper.GetIdentifierFromGuid (group.ID);
            foreach (object item in newItems)
            {
                if (item is int)
                {
                    int index = (int)item;
                    LayoutElement layoutElement = group.Layout.Elements [index];
                    string fxtrId = RepositoryIdHelper.GetIdentifierStringFromGuid (layoutElement.Id);
                    if (symplFixtureRepository.TryGet (fxtrId, out Fixture fixture))
                    {
                        fixture.Layout = layoutId;
                        fixture.AddToGroup (groupId);
                        fixture.Arrangement =
                            new LayoutItemArrangement (layoutElement.PosX, layoutElement.PosY, layoutElement.PosZ,
                                layoutElement.ScaleX, layoutElement.ScaleY, layoutElement.ScaleZ, layoutElement.RotX,
                                layoutElement.RotY, layoutElement.RotZ);
                        pendingChanges = true;
                    }
                }
            }

            if (pendingChanges)
            {
                symplFixtureRepository.CommitPendingChanges();
            }
        }

        protected override void OnItemsRemovedFromGroup (LayoutGroup layoutGroup, System.Collections.IList oldItems)
        {
            // An index into an empty element list would throw, so removal is skipped altogether.
            if (layoutGroup.Layout.Elements.Count == 0)
            {
                return;
            }

            bool pendingChanges = false;
            long layoutId = RepositoryIdHelper.GetIdentifierFromGuid (layoutGroup.Layout.ID);
            long groupId = RepositoryIdHelper.GetIdentifierFromGuid (layoutGroup.ID);
            foreach (object item in oldItems)
            {
                if (item is int)
                {
                    int index = (int)item;
                    string fxtrId =
                        RepositoryIdHelper.GetIdentifierStringFromGuid (layoutGroup.Layout.Elements [index].Id);
                    if (symplFixtureRepository.TryGet (fxtrId, out Fixture fixture))
                    {
                        // The layout id is still set to the group's layout on removal; only the
                        // group id leaves the fixture's group set, and the arrangement stays as it
                        // was.
                        fixture.Layout = layoutId;
                        fixture.RemoveFromGroup (groupId);
                        pendingChanges = true;
                    }
                }
            }

            if (pendingChanges)
            {
                symplFixtureRepository.CommitPendingChanges();
            }
        }
    }
}
