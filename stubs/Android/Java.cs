// Stand-in of the Java bridge types the app names: Java.Lang.Object (base of the listener) and
// Java.Lang.Thread (the service's worker thread), plus Android.Runtime's GeneratedEnum marker and
// the resource id update that the generated Resource class calls.
using System;

namespace Java.Lang
{
    public class Object
    {
    }

    public class Thread : Object
    {
        readonly Action _run;

        public Thread(Action runnable)
        {
            _run = runnable;
        }

        public void Start()
        {
            new System.Threading.Thread(() => _run()) { IsBackground = true }.Start();
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>Resource ids are the constants of the generated class; nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}
