/*
 * Holds cached state for one function block in public mutable fields, none of them initialized
 * here.
 */
using System;
namespace Lorralor.Assemble.Model.Communication
{
    public class FunctionBlockCache
    {
        public Guid FbGuid;
        public DateTime? LastFullHistoryTimestamp;
        public DataPack StatisticData;
    }
}
