/*
 * Keeps objects alive on behalf of weakly referenced owners. Each held object is a strong
 * dictionary key mapped to the weak references that depend on it, and it stays in the map while at
 * least one of them is alive. Every registration first purges dead references. CleanUp can also be
 * called directly, or with one object to drop its entry outright.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Lorralor.Core.Globalization
{
    public static class ObjectDependencyManager
    {
        /// <summary>
        /// Shared by all methods. The synchronized methods lock on the type, and the parameterless
        /// CleanUp is covered by the synchronized overload it calls.
        /// </summary>
        static Dictionary<object, List<WeakReference>> dependencies = new Dictionary<object, List<WeakReference>>();

        [MethodImpl( MethodImplOptions.Synchronized )]
        public static bool AddObjectDependency(WeakReference weakRefDp, object objToHold)
        {
            CleanUp();

            if (objToHold == null)
                throw new ArgumentNullException("objToHold", "Object to hold reference could not be null.");
            if (objToHold.GetType() == typeof(WeakReference))
                throw new ArgumentException("Object to hold reference could not be type of System.WeakReference.", "objToHold");
            // weakRefDp must not be null, since its Target is read here.
            if (weakRefDp.Target == objToHold)
                throw new InvalidOperationException("The given reference and object to be hold could not be the same.");

            bool success = false;
            if (!dependencies.ContainsKey(objToHold))
            {
                List<WeakReference> weakRefList = new List<WeakReference>();
                weakRefList.Add(weakRefDp);
                dependencies.Add(objToHold, weakRefList);

                success = true;
            }
            else
            {
                List<WeakReference> weakRefList = dependencies[objToHold];
                // WeakReference does not override Equals, so only the same WeakReference instance
                // counts as a duplicate, and registering a duplicate returns false.
                if (!weakRefList.Contains(weakRefDp))
                {
                    weakRefList.Add(weakRefDp);
                    success = true;
                }
            }
            return success;
        }

        public static void CleanUp()
        {
            CleanUp(null);
        }

        [MethodImpl( MethodImplOptions.Synchronized )]
        public static void CleanUp(object objToRemove)
        {
            if (objToRemove == null)
            {
                List<object> keysToDispose = new List<object>();

                foreach (KeyValuePair<object, List<WeakReference>> pair in dependencies)
                {
                    // Walks backwards so that RemoveAt does not shift entries not yet checked.
                    // Keys whose lists end up empty are collected and removed afterwards, because
                    // the dictionary cannot change while it is being enumerated.
                    for (int i = pair.Value.Count - 1; i >= 0; --i)
                    {
                       if (!pair.Value[i].IsAlive)
                            pair.Value.RemoveAt(i);
                    }

                    if (pair.Value.Count == 0)
                        keysToDispose.Add(pair.Key);
                }

                for (int i = keysToDispose.Count - 1; i >= 0; --i)
                    dependencies.Remove(keysToDispose[i]);

                keysToDispose.Clear();
                keysToDispose = null;
            }
            else
            {
                // Removing an object that is not registered throws instead of returning quietly.
                if (!dependencies.Remove(objToRemove))
                    throw new Exception("Key could not be removed. It is no longer valid.");
            }
        }
    }
}
