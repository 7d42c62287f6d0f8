/*
 * Decides whether a connection type has enough settings to be tried, checking the schema's active
 * values or the machine's physical ports.
 */
namespace Lorralor.Assemble.ViewModel.Common
{
    using System;
    using System.Windows.Controls;
    using System.Globalization;
    using Lorralor.Assemble.ViewModel.Communication;
    using Lorralor.Assemble.ViewModel.Connect;
    using Lorralor.Assemble.View.Common.Rules;

    public static class ConnectionCheck
    {
        private static IPValidationRule _IPValidationRule = new IPValidationRule();
        /// <summary>
        /// schema is dereferenced for Network and Webserver, so it must be non-null there. USB and
        /// SD ignore it, and any other type returns false.
        /// </summary>
        public static bool IsConfigured(ConnectionTypes type, SchemaRss schema)
        {
            bool bResult = false;
            switch (type)
            {
                case ConnectionTypes.Network:
                    if (!String.IsNullOrEmpty(schema.ActiveIP) && _IPValidationRule.Validate(schema.ActiveIP, CultureInfo.CurrentCulture).IsValid)
                        return true;
                    break;
                case ConnectionTypes.USB:
                    if ((CurrentComPort.GetPhysicalPorts()).Length > 0)
                        return true;
                    break;
                case ConnectionTypes.SD:
                    return true;
                case ConnectionTypes.Webserver:
                    if (!String.IsNullOrEmpty(schema.ActiveCustomerServiceUrl) && !String.IsNullOrEmpty(schema.ActiveCustomerServiceUser) && !String.IsNullOrEmpty(schema.ActiveCustomerServicePassword) && schema.ActiveCustomerServiceUrl.StartsWith("https://") && schema.ActiveCustomerServiceUrl.EndsWith("asmx"))
                        return true;
                    break;
            }

            return bResult;
        }
    }
}
