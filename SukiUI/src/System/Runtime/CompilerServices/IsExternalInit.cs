// Polyfill to allow `init` accessors on older .NET (netstandard2.0)
// Required when using `init` properties.

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler requires this type by name for init accessors. Internal avoids clashes with
    /// other assemblies.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal class IsExternalInit { }
}
