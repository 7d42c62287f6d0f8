/*
 * Creates objects through a stored factory delegate: the constructor passes the type and
 * constructor parameter types to CreateDynamicMethod, and CreateInstance invokes TargetCreate.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection.Emit;
namespace Lorralor.Core.Common
{
    public partial class ObjectCreateMethod
    {
        private delegate object ObjectFactory();

        private ObjectFactory TargetCreate;

        public ObjectCreateMethod(Type type, Type[] ctor)
        {
            CreateDynamicMethod(type, ctor);
        }

        public object CreateInstance()
        {
            return TargetCreate();
        }

    }
}
