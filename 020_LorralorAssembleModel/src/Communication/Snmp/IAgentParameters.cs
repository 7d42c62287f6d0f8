using SnmpSharpNet;
using System;

namespace Lorralor.Assemble.Model.Communication.Snmp
{
    /// <summary>Provides support for some uniform behavior in our agent parameter classes.</summary>
    public interface IAgentParameters
    {
        /// <summary>
        /// Gets the SNMP version these parameters refer to.
        /// </summary>
        SnmpVersion Version { get; }

        /// <summary>
        /// Determines if the parameters are minimally valid for initiating an SNMP request.
        /// </summary>
        /// <returns>Returns true if the parameters are minimally valid, false otherwise.</returns>
        /// <remarks>
        /// <para>Individual parameter classes can be tested for compliance with specific rules (such
        /// as this one) using standard "interface" syntax:</para>
        /// 
        /// <code>
        /// if (parameters is IAgentParameters)
        /// {
        ///     if (false == ((IAgentParameters)parameters).Valid())
        ///     {
        ///         // Not good, don't send this request!
        ///     }
        /// }
        /// </code>
        /// 
        /// <para>Parameter classes designed to work with specific tools or certain agent configurations
        /// may have a more stringent implementation of this method.</para>
        /// </remarks>
        bool Valid();

        /// <summary>
        /// Initializes the common portions of the specified <see cref="SnmpPacket"/>.
        /// </summary>
        /// <param name="packet">Packet to initialize.</param>
        void InitializePacket(SnmpPacket packet);

        /// <summary>
        /// Creates a copy of the parameters.
        /// </summary>
        /// <returns>The copied parameters.</returns>
        object Clone();
    }
}
