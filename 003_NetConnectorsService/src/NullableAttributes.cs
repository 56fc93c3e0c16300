/*
 * Defines, in their well-known namespaces, the internal attributes that record nullable reference
 * annotations: NullableAttribute holds one flag byte per type position, NullableContextAttribute
 * holds one default flag for a whole scope, and EmbeddedAttribute has no members.
 */
using System;
using System.Runtime.CompilerServices;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {
        public EmbeddedAttribute()
        {
        }
    }
}
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        // Fields
        public readonly byte[] NullableFlags;
        // Methods
        public NullableAttribute(byte value)
        {
            // Wrapping the single byte in a one-element array gives both constructors the same
            // NullableFlags shape.
            this.NullableFlags = new byte[] { value };
        }

        public NullableAttribute(byte[] value)
        {
            // The given array is stored by reference, not copied.
            this.NullableFlags = value;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        // Fields
        public readonly byte Flag;
        // Methods
        public NullableContextAttribute(byte value)
        {
            this.Flag = value;
        }
    }
}
