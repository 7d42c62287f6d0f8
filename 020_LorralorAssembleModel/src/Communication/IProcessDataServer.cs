/*
 * Extends the client contract with performance counting, languages, a Guid and traffic updates.
 */
using System;

namespace Lorralor.Assemble.Model.Communication;

public interface IProcessDataServer : IProcessDataClient
{
    bool PerformanceCounting { get; set; }

    object Languages { get; }

    Guid CsGuid { get; }

    void UpdateTraffic(object oPara);
}
