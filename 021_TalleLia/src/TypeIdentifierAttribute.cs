using System;

namespace TalleLia
{
    /// <summary>
    /// Shadows the embedded-type marker on these declarations, so they are plain interop types
    /// that the card token provider and the card engine's stand-in can name (the compiler hides
    /// embedded types of a referenced assembly, and Mono has no type equivalence).
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }
}
