using System;

namespace DorriFen.Driver
{
    /// <summary>
    /// Used for internally preserving types, fields, methods, etc from linkage, even
    /// if they are not used by user code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct |
        AttributeTargets.Field | AttributeTargets.Event |
        AttributeTargets.Constructor | AttributeTargets.Method |
        AttributeTargets.Property, Inherited = false)]
    public sealed class PreserveAttribute : Attribute
    {
        /// <summary>
        /// When true, asks the linker to keep every member of the marked type.
        /// </summary>
        public bool AllMembers;
        /// <summary>
        /// When true, the member is kept only if its containing type is kept.
        /// </summary>
        public bool Conditional;
    }
}
