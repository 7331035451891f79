namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declares the attribute by its well-known runtime name; AllowMultiple lets the assembly name
    /// several target assemblies. The assembly name is not stored, because only the attribute's
    /// presence in metadata matters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : global::System.Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IgnoresAccessChecksToAttribute"/> class.
        /// </summary>
        public IgnoresAccessChecksToAttribute(string assemblyName)
        {
        }
    }
}
