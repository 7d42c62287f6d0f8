using System;

namespace Lorralor.Assemble.ViewModel.Common
{
    /// <summary>
    /// Pairs a template with the control system it belongs to, by ID and name.
    /// </summary>
    public class TemplateSystem
    {
        private Guid controlSystemID;
        private string name;

        /// <summary>
        /// Gets or sets the control system ID.
        /// </summary>
        /// <value>The control system ID.</value>
        public Guid ControlSystemID
        {
            get { return controlSystemID; }
            set { controlSystemID = value; }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
