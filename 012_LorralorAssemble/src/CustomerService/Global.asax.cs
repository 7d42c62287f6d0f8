namespace Lorralor.Assemble.CustomerService
{
    using System;
    using System.Web;
    using System.Web.SessionState;
    using Lorralor.Core.Logging;

    /// <summary> Event Handling Class for Application events. </summary>
    public class Global : HttpApplication
    {
        #region Application events
        /// <summary> Handles the Start event of the Application control. </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Application_Start(object sender, EventArgs e)
        {
            // The log must be initialized before the first Log call, so this stays the first
            // statement of start-up.
            Log.Initialize("Assemble");
            Log.Info("Application is starting...");
        }

        /// <summary> Handles the Start event of the Session control. </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Session_Start(object sender, EventArgs e)
        {
        }

        /// <summary> Handles the BeginRequest event of the Application control. </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Application_BeginRequest(object sender, EventArgs e)
        {
        }

        /// <summary> Handles the AuthenticateRequest event of the Application control. </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
        }

        /// <summary> Handles the Error event of the Application control. </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Application_Error(object sender, EventArgs e)
        {
        }

        /// <summary> Handles the End event of the Session control. </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Session_End(object sender, EventArgs e)
        {
        }

        /// <summary> Handles the End event of the Application control. </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Application_End(object sender, EventArgs e)
        {
            // This also runs when the application domain is recycled or shut down, not only on a
            // final stop.
            Log.Info("Application is stopped...");
        }
        #endregion
    }
}
