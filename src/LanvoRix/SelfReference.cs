using System;

namespace LanvoRix
{
    /// <summary>
    /// Marks a field that the scene fills with a component of this object, or of its children.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SelfReference : Attribute
    {
        public readonly bool optional;
        public readonly bool children;
        public readonly bool parents;

        public SelfReference(bool optional, bool children, bool parents)
        {
            this.optional = optional;
            this.children = children;
            this.parents = parents;
        }

        public SelfReference(bool optional) : this(optional, false, false) { }

        public SelfReference() : this(false) { }
    }
}
