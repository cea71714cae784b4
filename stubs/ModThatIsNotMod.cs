// Stand-in for ModThatIsNotMod's custom MonoBehaviour support: it remembers which behaviour types a mod registered
// and refuses to set up a behaviour of any other type.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ModThatIsNotMod.MonoBehaviours
{
    public static class CustomMonoBehaviourHandler
    {
        static readonly HashSet<Type> registered = new HashSet<Type>();

        public static void RegisterMonoBehaviourInIl2Cpp<T>() where T : MonoBehaviour
        {
            registered.Add(typeof(T));
        }

        /// <summary>Here the managed object is the only one, so there is nothing to copy; the type must be registered.</summary>
        public static void SetFieldValues(MonoBehaviour behaviour)
        {
            if (!registered.Contains(behaviour.GetType()))
                throw new InvalidOperationException(behaviour.GetType().Name + " was never registered in Il2Cpp");
        }
    }
}
