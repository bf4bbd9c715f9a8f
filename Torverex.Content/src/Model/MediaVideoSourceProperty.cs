/*
 * Defines the video source selection property kind: a shared singleton property type, descriptors
 * that declare properties of it, and factories that build its design-time and runtime instances.
 * The type carries the system services the design-time instance needs. These are set as properties
 * on the singleton rather than passed per descriptor, so every property of this kind shares one
 * set. Values are IVideoSourceDescriptor objects, serialized through
 * VideoSourceDescriptorSerializer under the type name given to the base constructor.
 */
using Torverex.Base.Data.Serialization;
using Torverex.Content.Properties;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.Providers;
using Torverex.VideoInput.Contracts.SourcesManagement;
using System;

namespace Torverex.Content.Model
{
    /// <summary>ビデオソース選択プロパティ。</summary>
    public static class MediaVideoSourceProperty
    {
        /// <summary>
        /// プロパティ型。
        /// </summary>
        public static readonly MediaVideoSourcePropertyType Type = MediaVideoSourcePropertyType.Instance;
    }

    /// <summary>
    /// ビデオソース選択プロパティ記述。
    /// </summary>
    public sealed class MediaVideoSourcePropertyDescriptor : ValueTypePropertyDescriptor<IVideoSourceDescriptor>
    {
        #region コンストラクタ、破棄

        /// <summary>
        /// <see cref="MediaVideoSourcePropertyDescriptor"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <exception cref="ArgumentNullException">引数 <paramref name="name"/> が <c>null</c> です。</exception>
        public MediaVideoSourcePropertyDescriptor(string name, ContentObjectPropertyAccess access, IVideoSourceDescriptor initialValue = null, string description = null, string category = null)
            : base(name, MediaVideoSourceProperty.Type, initialValue, access, description, category)
        {
        }

        /// <summary>
        /// <see cref="MediaVideoSourcePropertyDescriptor"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <exception cref="ArgumentNullException">引数 <paramref name="identifier"/> や <paramref name="displayName"/> が <c>null</c> です。</exception>
        public MediaVideoSourcePropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, IVideoSourceDescriptor initialValue = null, string description = null, string category = null)
            : base(identifier, displayName, MediaVideoSourceProperty.Type, initialValue, access, description, category)
        {
        }

        #endregion
    }

    /// <summary>
    /// ビデオソース選択プロパティ型。
    /// </summary>
    public sealed class MediaVideoSourcePropertyType : ValueTypePropertyType<IVideoSourceDescriptor>
    {
        #region インスタンス

        /// <summary>
        /// インスタンス。
        /// </summary>
        public static readonly MediaVideoSourcePropertyType Instance = new MediaVideoSourcePropertyType();

        #endregion

        #region コンストラクタ、破棄

        /// <summary>
        /// <see cref="MediaVideoSourcePropertyType"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        private MediaVideoSourcePropertyType()
            : base("torverex.MediaVideoSource", VideoSourceDescriptorSerializer.Instance)
        {
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// ビデオソースインターフェイス型を取得または設定します。
        /// </summary>
        public IVideoSourceInterfaceTypes VideoSourceInterfaceTypes { get; set; }

        /// <summary>
        /// システム構成モデルを取得または設定します。
        /// </summary>
        public ISystemModel SystemModel { get; set; }

        /// <summary>
        /// ビデオ入力設定記述プロバイダを取得または設定します。
        /// </summary>
        public IVideoSourceDescriptorProvider DescriptorProvider { get; set; }

        #endregion

        #region 非公開メソッド

        /// <inheritdoc/>
        protected override DesignTimeProperty<IVideoSourceDescriptor> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<IVideoSourceDescriptor, IVideoSourceDescriptor> description)
        {
            // VideoSourceInterfaceTypes and SystemModel must be assigned on Instance before the
            // first design-time instance is built, because the DesignTimeMediaVideoSourceProperty
            // constructor throws ArgumentNullException when either is null. Assigning them later
            // does not reach instances already created, since each stores them at construction.
            return new DesignTimeMediaVideoSourceProperty(owner, description, this.VideoSourceInterfaceTypes, this.SystemModel);
        }

        /// <inheritdoc/>
        protected override RuntimeProperty<IVideoSourceDescriptor> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<IVideoSourceDescriptor, IVideoSourceDescriptor> description)
        {
            // The runtime instance receives none of the services, so it does not react to device
            // deletion; it starts from the descriptor's InitialValue, and its text form is the
            // descriptor's Name.
            return new RuntimeMediaVideoSourceProperty(owner, description);
        }

        #endregion
    }
}
