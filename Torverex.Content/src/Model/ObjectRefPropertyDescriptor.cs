namespace Torverex.Content.Model
{
    /// <summary>
    /// コンテンツオブジェクト参照プロパティの記述を表します。
    /// </summary>
    /// <remarks>
    /// <see cref="ObjectRefPropertyDescriptor"/> は、参照するコンテンツオブジェクトの型を指定として構築されるので、デザイン時には異なる参照先コンテンツオブジェクトを代入することができません （実行時には代入することが可能）。
    /// </remarks>
    public sealed class ObjectRefPropertyDescriptor : ContentObjectPropertyDescriptor<DesignTimeContentObject, RuntimeContentObject>
    {
        #region コンストラクタ

        /// <summary>
        /// <see cref="ObjectRefPropertyDescriptor"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ObjectRefPropertyDescriptor(string name, ContentObjectPropertyAccess access, ObjectRefPropertyType type, string description = null, string category = null)
            : base(name, type, null, access, description, category)
        {
        }

        /// <summary>
        /// <see cref="ObjectRefPropertyDescriptor"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ObjectRefPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, ObjectRefPropertyType type, string description = null, string category = null)
            : base(identifier, displayName, type, null, access, description, category)
        {
        }

        #endregion
    }
}
