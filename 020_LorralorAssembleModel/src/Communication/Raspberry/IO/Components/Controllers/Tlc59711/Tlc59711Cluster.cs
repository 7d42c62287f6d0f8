/*
 * Enumerates the cluster lazily, building a new Tlc59711Device for each index below _count over a
 * MemorySubset of the shared _bytes taken at i * 28, so device 2 starts at byte 56.
 */
using System.Collections.Generic;
using Lorralor.Assemble.Model.Communication.Raspberry.IO.Interop;

namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Components.Controllers.Tlc59711
{
    public partial class Tlc59711Cluster : ITlc59711Cluster
    {
        public IEnumerator<ITlc59711Device> GetEnumerator()
        {
            for (var i = 0; i < _count; i++)
            {
                var subset = new MemorySubset(_bytes, i * 28, 28, false);
                yield return new Tlc59711Device(subset, null);
            }
        }
    }
}
