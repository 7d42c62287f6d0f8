/*
 * Holds one FunctionBlockRss and one RssDesignerCanvas together, and each property simply stores
 * or returns its backing field with no checks.
 */
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.View.LogicDesigner.Designer;

namespace Lorralor.Assemble.View.LogicDesigner.ViewModel
{
    public class FunctionBlockCanvas
    {
        FunctionBlockRss _FunctionBlock;
        RssDesignerCanvas _DesignerCanvas;

        /// <summary>
        /// The constructor assigns nothing, so both properties read null until a caller sets them.
        /// </summary>
        public FunctionBlockCanvas()
        {}

        public FunctionBlockRss FunctionBlock
        {
            get
            {
                return _FunctionBlock;
            }
            set
            {
                // Setting replaces the reference and raises no change notification.
                _FunctionBlock = value;
            }
        }

        public RssDesignerCanvas DesignerCanvas
        {
            get
            {
                return _DesignerCanvas;
            }
            set
            {
                _DesignerCanvas = value;
            }
        }
    }
}
