/*
 * Base type for the property adapters; Reset is a no-op unless overridden.
 */
using UnityEngine;

namespace QuameLor
{
    [Beebyte.Obfuscator.Skip]
    public class ObjectProp
    {
        public ObjectProp()
        {
        }

        public virtual void Reset()
        {
            
        }
    }
}
