/*
 * Contract for lists sized by Create(iCount) and exposed as a non-generic Array.
 */
using System;

namespace Lorralor.Assemble.Model.Serializer
{
    public interface ISerializableList
    {
        void Create(int iCount);

        Array Array { get; }
    }
}
