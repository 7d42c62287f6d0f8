using System.Windows.Controls;
using Lorralor.Assemble.ViewModel.Connect;

namespace Lorralor.Assemble.ViewModel.Common
{
    /// <summary>
    /// Pairs a screenshot image with the visualization block it shows.
    /// </summary>
    public class VisualizationScreenshot
    {
        private Image image;

        /// <summary>
        /// Gets or sets the screenshot.
        /// </summary>
        /// <value>The screenshot.</value>
        public Image Screenshot
        {
            get { return image; }
            set { image = value; }
        }

        /// <summary>
        /// Gets or sets the block.
        /// </summary>
        /// <value>The block.</value>
        public VisualizationBlock Block { get; set; }
    }
}
