/*
 * Shares one RdmObserverBlockUpdater per layout group ID among any number of callers, counting how
 * many hold it. Register hands back the existing updater for a group or builds a new one from the
 * stored system model and RDM model manager; Unregister lowers the count and disposes the updater
 * once no holders remain. All dictionary access happens under a lock on the dictionary itself.
 * Dispose disposes every remaining updater whatever its count.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Rdm.Model;

namespace SympholightCore.Workflow.Blocks.Rdm.Engine
{
    /// <summary>
    /// RdmObserverBlockUpdater のインスタンスを管理するクラス
    /// </summary>
    internal sealed class RdmObserverBlockUpdaterManager : IDisposable
    {
        /// <summary>
        /// Passed unchanged into every updater this manager creates.
        /// </summary>
        private readonly ISystemModel _systemModel;
        private readonly RdmModelManager _rdmModelManager;
        private bool _isDisposed;
        /// <summary>
        /// Maps a group ID to its shared updater and the number of registrations not yet undone.
        /// </summary>
        private readonly Dictionary<Guid, RefCountUpdaterPair> _groupIdMapperDictionary =
            new Dictionary<Guid, RefCountUpdaterPair>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RdmObserverBlockUpdaterManager(ISystemModel systemModel, RdmModelManager rdmModelManager)
        {
            _systemModel = systemModel;
            _rdmModelManager = rdmModelManager;
        }

        /// <summary>
        /// 破棄
        /// </summary>
        public void Dispose()
        {
            // Repeat calls do nothing because the flag is set before any updater is disposed.
            if (!_isDisposed)
            {
                _isDisposed = true;

                lock (_groupIdMapperDictionary)
                {
                    foreach (var pair in _groupIdMapperDictionary.Values)
                    {
                        pair.Updater.Dispose();
                    }

                    _groupIdMapperDictionary.Clear();
                }
            }
        }

        /// <summary>
        /// グループを登録
        /// </summary>
        public void Register(LayoutGroup layoutGroup, out RdmObserverBlockUpdater updater)
        {
            // 既に登録されたものがあれば返す。なければ作る。
            updater = null;

            // A null group leaves the out value null and registers nothing.
            if (layoutGroup is not null)
            {
                lock (_groupIdMapperDictionary)
                {
                    // First Register for a group creates an entry with count 1; a second Register
                    // returns the same instance and raises the count to 2.
                    if (!_groupIdMapperDictionary.TryGetValue(layoutGroup.ID, out var pair))
                    {
                        updater = CreateUpdaterInstance(layoutGroup);
                        _groupIdMapperDictionary[layoutGroup.ID] = new RefCountUpdaterPair(updater);
                    }
                    else
                    {
                        updater = pair.Updater;
                        pair.ReferenceCount++;
                    }
                }
            }
        }

        /// <summary>
        /// グループの登録を解除
        /// </summary>
        public void Unregister(ref RdmObserverBlockUpdater updater)
        {
            if (updater is not null)
            {
                // The entry is found through the group the updater currently reports, not through
                // anything the caller passes.
                var group = updater.CurrentGroup;
                if (group is not null)
                {
                    lock (_groupIdMapperDictionary)
                    {
                        // With no matching entry, such as after Dispose cleared the map, only the
                        // caller's reference is cleared.
                        if (_groupIdMapperDictionary.TryGetValue(group.ID, out var pair))
                        {
                            pair.ReferenceCount--;
                            // Example: two Registers then two Unregisters take the count 2 to 1 to
                            // 0, and only the second removes and disposes the updater.
                            if (pair.ReferenceCount <= 0)
                            {
                                _groupIdMapperDictionary.Remove(group.ID);
                                // Removal happens before disposal under the lock, so a later
                                // Register for this ID builds a fresh updater.
                                pair.Updater.Dispose();
                            }
                        }
                    }
                }

                // Clearing the caller's variable through ref keeps it from reusing an updater that
                // may now be disposed.
                updater = null;
            }
        }

        /// <summary>
        /// RdmObserverBlockUpdater を生成
        /// </summary>
        private RdmObserverBlockUpdater CreateUpdaterInstance(LayoutGroup layoutGroup)
        {
            return new RdmObserverBlockUpdater(layoutGroup, _systemModel, _rdmModelManager);
        }

        /// <summary>
        /// 参照数付き Updater ペア
        /// </summary>
        private class RefCountUpdaterPair
        {
            /// <summary>
            /// コンストラクタ
            /// </summary>
            public RefCountUpdaterPair(RdmObserverBlockUpdater updater)
            {
                Updater = updater;
                // Counts the Register call that created this pair.
                ReferenceCount = 1;
            }

            /// <summary>
            /// 参照数
            /// </summary>
            public int ReferenceCount { get; set; }

            /// <summary>
            /// アップデータ
            /// </summary>
            public RdmObserverBlockUpdater Updater { get; }
        }
    }
}
