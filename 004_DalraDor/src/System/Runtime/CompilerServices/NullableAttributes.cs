namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// C#のNullableアノテーションが有効になっている場合に、コンパイラによって自動的に生成される属性
    /// </summary>
    /// <seealso cref="System.Attribute" />
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.ReturnValue | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Event | AttributeTargets.Class | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    sealed partial class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableAttribute"/> class.
        /// </summary>
        public NullableAttribute(byte f) => NullableFlags = new byte[] { f };

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableAttribute"/> class.
        /// </summary>
        public NullableAttribute(byte[] f) => NullableFlags = f;
    }

    /// <summary>
    /// C#のNullableアノテーションが有効になっている場合に、コンパイラによって自動的に生成される属性
    /// </summary>
    /// <remarks>
    /// NullableContextAttributeが設定されたフィールド/クラスの直下に記述されている定義は、NullableContextAttributeの、
    /// アノテーションの有効無効の設定値を参照する
    /// </remarks>
    /// <seealso cref="System.Attribute" />
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    sealed partial class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableContextAttribute"/> class.
        /// </summary>
        public NullableContextAttribute(byte f) => Flag = f;
    }
}
