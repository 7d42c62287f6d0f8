using System.Collections.Generic;
using Lorralor.Assemble.Model.Ports.Logic;

namespace Lorralor.Assemble.Model.Connect
{
    /// <summary>
    /// The charge optimizers of the schema, one an optimizer ID, shared by the charge points and
    /// the optimizer port that carry that ID.
    /// </summary>
    public partial class SchemaMfc
    {
        private readonly Dictionary<int, ChargeOptimizer> chargeOptimizers = new Dictionary<int, ChargeOptimizer>();

        /// <summary>
        /// The optimizer of the port's ID, made at its first use; the port is registered with it.
        /// </summary>
        public IChargeOptimizer GetChargePortOptimizer(IChargeOptimizerBase port)
        {
            ChargeOptimizer optimizer;
            lock (chargeOptimizers)
            {
                if (!chargeOptimizers.TryGetValue(port.OptimizerId, out optimizer))
                    chargeOptimizers[port.OptimizerId] = optimizer = new ChargeOptimizer(port.OptimizerId);
            }
            optimizer.Register(port);
            return optimizer;
        }

        public void RemoveChargePortOptimizer(IChargeOptimizerBase port)
        {
            lock (chargeOptimizers)
            {
                foreach (ChargeOptimizer optimizer in chargeOptimizers.Values)
                    optimizer.Remove(port);
            }
        }
    }
}
