/*
 * Declares two marker attributes that can be placed on any target; each carries a public
 * doShallowCopy flag, which only NoDeepCopyAttribute can set through its constructor.
 */
using System;

namespace ZENTEFEN
{
    [AttributeUsage(AttributeTargets.All)]
    public class NoDeepCopyAttribute : Attribute
    {
        public bool doShallowCopy = false;
        public NoDeepCopyAttribute() { }
        public NoDeepCopyAttribute(bool doShallowCopy)
        {
            this.doShallowCopy = doShallowCopy;
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class IgnoreWhenTraversingAttribute : Attribute
    {
        public bool doShallowCopy = false;
        public IgnoreWhenTraversingAttribute() { }
    }
}
