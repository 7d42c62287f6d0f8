/*
 * Helpers for the main view model. They create a local PhoenixAXL communication interface wrapped
 * for the view, ask the user for a hardware series, and route offline log messages from a whole
 * tree of function blocks to the current schema's log. They also load application configuration at
 * startup. The settings file gives the first values, the executable's config file can override the
 * send timeout, and a missing file path is reset to a folder under the user's documents and saved.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevComponents.WpfRibbon;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Modules.ProtocolConfiguration;
using Lorralor.Assemble.View.Controls;
using Lorralor.Assemble.View.Controls.RuntimeConfiguration.EthernetIP;
using Lorralor.Assemble.View.Controls.RuntimeConfiguration.Modbus;
using Lorralor.Assemble.View.Controls.RuntimeConfiguration.Plugin;
using Lorralor.Assemble.View.Controls.RuntimeConfiguration.Profinet;
using Lorralor.Assemble.View.Controls.RuntimeConfiguration.RSAxl;
using Lorralor.Assemble.View.Controls.RuntimeConfiguration.S7;
using Lorralor.Assemble.View.Main.View;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Modules.ProtocolConfiguration;
using Lorralor.Assemble.ViewModel.Ribbon;
using Lorralor.Core.Logging;
using DriverDefinition = Lorralor.Assemble.Model.Modules.ProtocolConfiguration.DriverDefinition;
using Lorralor.Assemble.ViewModel.Backup;
using Lorralor.Assemble.ViewModel.Backup.Backup;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.Interfaces;
using System.Windows.Input;
using Lorralor.Assemble.View.Controls.Comment;
using Lorralor.Assemble.ViewModel.Plugins;
using Size = System.Drawing.Size;

namespace Lorralor.Assemble.View.Main.ViewModel
{
    public partial class MainViewModel : Lorralor.Assemble.ViewModel.ViewModelBase, IInitialized
    {
        #region Region public methods
        private static CommunicationInterfaceRSS CreatePhoenixAxlInterface()
        {
            // The interface is tied to whatever schema is current when this runs.
            CommunicationInterface phoenixAxlInterface = new CommunicationInterface(Globals.CurrentSchema);

            // The IP address setting holds the literal "LOCAL" rather than a numeric address.
            phoenixAxlInterface.AddOrUpdateSetting(InterfaceSettingIndex.IpAddress, "LOCAL");
            phoenixAxlInterface.Type = CommunicationInterfaceTypes.PhoenixAXL;

            return new CommunicationInterfaceRSS(phoenixAxlInterface);
        }

        private HWSeries AskHWSerie()
        {
            SelectHWSerieDialog dialog = new SelectHWSerieDialog();

            var dialogResult = dialog.ShowDialog();

            // ShowDialog returns a nullable bool, so a cancelled or closed dialog (false or null)
            // does not take this branch.
            if (dialogResult == true)
            {
                return (HWSeries)dialog.SelectedItem.Key;
            }

            // BK is the fallback whenever no series was confirmed.
            return HWSeries.BK;
        }


        #region Methods

        /// <summary>
        /// Walks the tree depth-first, subscribing at every node; calling it twice on the same tree
        /// subscribes twice, so each message would be logged twice.
        /// </summary>
        private void SetLogMessageHandlerRecursive(FunctionBlockRss functionBlockRss)
        {
            functionBlockRss.Packs.OfflineMessagePack.MessageItemsEnqued += HandleLogMessages;

            foreach (FunctionBlockRss fbRss in functionBlockRss.FunctionBlockList.Values)
            {
                SetLogMessageHandlerRecursive(fbRss);
            }
        }

        public void HandleLogMessages(object sender)
        {
            // Senders that are not a MessagePack are ignored silently.
            if (sender is MessagePack messagePack)
            {
                Globals.CurrentSchema.LogAllOfflineOutputMessages(messagePack);
            }
        }

        #endregion
        #endregion

        #region Region private methods

        private void InitializeConfiguration()
        {
            try
            {
                // The settings value is a default that the exe config below can replace.
                Config.CustomerServiceSendTimeout = Properties.Settings.Default.CustomerServiceSendTimeout;

                try
                {
                    Config.Configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    // TimeSpan.Parse throws on a missing or malformed value; the catch keeps the
                    // settings timeout and lets the remaining settings still load.
                    Config.CustomerServiceSendTimeout = TimeSpan.Parse(Config.GetApplicationConfig("CustomerServiceSendTimeout"));
                }
                catch (Exception ex)
                {
                    Log.Error("Error at reading Settings! ", ex);
                }
                Config.ActivationService = Properties.Settings.Default.ActivationServiceUrl;
                Config.ShowConnectors = Properties.Settings.Default.HideConnectors;
                Config.FullModus = Properties.Settings.Default.Fullmodus;
                Config.CommentTextColor = Properties.Settings.Default.CommentTextColor;
                Config.CommentColor = Properties.Settings.Default.CommentColor;
                bool configChanged = false;
                Config.HomeDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Only resets the path when the saved folder no longer exists; the new folder is
                // not created here.
                if (!Directory.Exists(Properties.Settings.Default.FilePath))
                {
                    Properties.Settings.Default.FilePath = Path.Combine(Environment.GetFolderPath(
                        Environment.SpecialFolder.Personal), "Assemble");
                    configChanged = true;
                }
                Config.FilePath = Properties.Settings.Default.FilePath;

                // Runs after HomeDirectory and FilePath are assigned, so it sees this run's
                // values.
                Config.RefreshPathes();

                // Saving only on change avoids rewriting user settings on every start.
                if (configChanged)
                {
                    Properties.Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                // Any other failure is logged as fatal but not rethrown, so startup continues with
                // whatever Config values were already set.
                Log.Fatal(Globals.GetResourceValue("Lorralor.Assemble.Messages.InvalidConfigPath"), ex);
            }
        }
        #endregion
    }
}
