using System;
using System.Reflection;

namespace Lorralor.Assemble.Model.Serializer
{
    /// <summary>
    /// A public read/write property as SerializeMfc finds it: its get_ and set_ accessor pair.
    /// </summary>
    public class PropInfoMfc
    {
        private readonly MethodInfo _get;
        private readonly MethodInfo _set;

        public PropInfoMfc(MethodInfo getMethod, MethodInfo setMethod)
        {
            _get = getMethod;
            _set = setMethod;
        }

        public string Name => _get.Name.Substring(4);

        public Type PropertyType => _get.ReturnType;

        public object GetValue(object obj)
        {
            return _get.Invoke(obj, null);
        }

        public void SetValue(object obj, object value)
        {
            _set.Invoke(obj, new[] { value });
        }
    }
}
