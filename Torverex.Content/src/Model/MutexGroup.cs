using Torverex.Content.Properties;
using System;

namespace Torverex.Content.Model
{
    /// <summary>
    /// 排他グループ規定。
    /// </summary>
    public static class MutexGroup
    {
        #region メソッド

        /// <summary>
        /// 排他グループ開始メソッド。
        /// </summary>
        public static string MethodStart;

        /// <summary>
        /// 排他グループ一時停止メソッド。
        /// </summary>
        public static string MethodPause;

        /// <summary>
        /// 排他グループ再開メソッド。
        /// </summary>
        public static string MethodContinue;

        /// <summary>
        /// 排他グループ停止メソッド。
        /// </summary>
        public static string MethodStop;

        /// <summary>
        /// 排他グループ次シーケンス定義メソッド。
        /// </summary>
        public static string MethodNextSequence;

        /// <summary>
        /// 排他グループ前シーケンス定義メソッド。
        /// </summary>
        public static string MethodPrevSequence;

        /// <summary>
        /// 排他グループシーケンス選択メソッド。
        /// </summary>
        public static string MethodGotoSequence;

        #endregion

        #region コンテンツオブジェクトクラス規定(ReadOnly)

        /// <summary>
        /// 排他グループ開始メソッド記述。
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorStart =
            new ContentObjectMethodDescriptor(ContentResources.MutexGroupMethodStart, null, null, ContentResources.MutexGroupMethodStart);

        /// <summary>
        /// 排他グループ一時停止メソッド記述。
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorPause =
            new ContentObjectMethodDescriptor(ContentResources.MutexGroupMethodPause, null, null, ContentResources.MutexGroupMethodPause);

        /// <summary>
        /// 排他グループ再開メソッド記述。
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorContinue =
            new ContentObjectMethodDescriptor(ContentResources.MutexGroupMethodContinue, null, null, ContentResources.MutexGroupMethodContinue);

        /// <summary>
        /// 排他グループ停止メソッド記述。
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorStop =
            new ContentObjectMethodDescriptor(ContentResources.MutexGroupMethodStop, null, null, ContentResources.MutexGroupMethodStop);

        /// <summary>
        /// 排他グループ次シーケンス定義メソッド記述。
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorNextSequence =
            new ContentObjectMethodDescriptor(ContentResources.MutexGroupMethodNextSequence, null, null, ContentResources.MutexGroupMethodNextSequence);

        /// <summary>
        /// 排他グループ前シーケンス定義メソッド記述。
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorPrevSequence =
            new ContentObjectMethodDescriptor(ContentResources.MutexGroupMethodPrevSequence, null, null, ContentResources.MutexGroupMethodPrevSequence);

        /// <summary>
        /// 排他グループシーケンス選択メソッド記述。
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorGotoSequence =
            new ContentObjectMethodDescriptor(ContentResources.MutexGroupMethodGotoSequence, new ContentObjectMethodArgument[]
            {
                new ContentObjectMethodArgument(IntProperty.Type, ContentResources.MutexGroupMethodGotoSequenceArg0Name, ContentObjectMethodArgumentDirection.In, ContentResources.MutexGroupMethodGotoSequenceArg0Description)
            }, null, ContentResources.MutexGroupMethodGotoSequence);

        /// <summary>
        /// 排他グループ型。
        /// </summary>
        public static readonly ObjectRefCollectionPropertyType MutexSequenceType =
            new ObjectRefCollectionPropertyType(ContentResources.MutexGroupPropertyMutexSequenceName, Sequence.Class);

        /// <summary>
        /// 排他グループID。
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyDescriptorMutexId =
            new IntPropertyDescriptor(ContentResources.MutexGroupPropertyMutexIdName, ContentObjectPropertyAccess.DesignTimeRuntimeReadable, 0, ContentResources.MutexGroupPropertyMutexIdDescription);

        /// <summary>
        /// 排他グループ定義
        /// </summary>
        public static readonly ObjectRefCollectionPropertyDescriptor PropertySequences =
            new ObjectRefCollectionPropertyDescriptor(ContentResources.MutexGroupPropertyMutexSequenceName, ContentObjectPropertyAccess.FullAccess, MutexSequenceType, new CollectionPropertyValue<DesignTimeContentObject>());

        /// <summary>
        /// コンテンツオブジェクトクラス規定。
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(ContentResources.MutexGroupName, ContentResources.MutexGroupName, ContentResources.MutexGroupDescription,
            new ContentObjectPropertyDescriptor[]
            {
                PropertyDescriptorMutexId,
                PropertySequences
            },
            new ContentObjectMethodDescriptor[]
            {
                MethodDescriptorStart,
                MethodDescriptorPause,
                MethodDescriptorContinue,
                MethodDescriptorStop,
                MethodDescriptorNextSequence,
                MethodDescriptorPrevSequence,
                MethodDescriptorGotoSequence
            });

        /// <summary>
        /// コンテンツオブジェクト型規定。
        /// </summary>
        public static readonly ContentObjectType Type = new ContentObjectType(ContentResources.MutexGroupName, ContentResources.MutexGroupName, MutexGroup.Class);

        #endregion
    }
}
