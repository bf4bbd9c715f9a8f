using System.Collections.Generic;

namespace Torverex.Content.Model
{
    /// <summary>
    /// 参照コレクションプロパティ記述。
    /// </summary>
    public sealed class ObjectRefCollectionPropertyDescriptor : ContentObjectPropertyDescriptor<CollectionPropertyValue<DesignTimeContentObject>, IList<RuntimeContentObject>>
    {
        #region コンストラクタ、破棄

        /// <summary>
        /// <see cref="ObjectRefCollectionPropertyDescriptor"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <exception cref="System.ArgumentNullException">引数 <paramref name="name"/> が <c>null</c> です。</exception>
        public ObjectRefCollectionPropertyDescriptor(string name, ContentObjectPropertyAccess access, ObjectRefCollectionPropertyType type, CollectionPropertyValue<DesignTimeContentObject> initialValue = null,
            string description = null, string category = null)
            : base(name, type, initialValue, access, description, category)
        {
        }

        /// <summary>
        /// <see cref="ObjectRefCollectionPropertyDescriptor"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <exception cref="System.ArgumentNullException">引数 <paramref name="identifier"/> や <paramref name="displayName"/> が <c>null</c> です。</exception>
        public ObjectRefCollectionPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, ObjectRefCollectionPropertyType type, CollectionPropertyValue<DesignTimeContentObject> initialValue = null,
            string description = null, string category = null)
            : base(identifier, displayName, type, initialValue, access, description, category)
        {
        }

        #endregion
    }
}
