using System;

#pragma warning disable IDE0130

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// NuGetパッケージに含まれるソースファイルを組み込む為に使用する属性
    /// </summary>
    /// <seealso cref="System.Attribute" />
    sealed class EmbeddedAttribute : Attribute
    {
    }
}
