using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Lorralor.Core.Common
{
    public partial class ObjectCreateMethod
    {
        /// <summary>
        /// Compiles a factory that calls the constructor of type with the parameter types ctor and
        /// returns the new instance as object. The factory takes no arguments, so ctor is normally
        /// Type.EmptyTypes.
        /// </summary>
        private void CreateDynamicMethod(Type type, Type[] ctor)
        {
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, ctor, null);
            if (constructor == null)
                throw new ArgumentException("No constructor with the given parameter types.", "ctor");

            DynamicMethod method = new DynamicMethod("Create" + type.Name, typeof(object), Type.EmptyTypes, type, true);
            ILGenerator il = method.GetILGenerator();
            il.Emit(OpCodes.Newobj, constructor);
            il.Emit(OpCodes.Ret);

            TargetCreate = (ObjectFactory)method.CreateDelegate(typeof(ObjectFactory));
        }
    }
}
