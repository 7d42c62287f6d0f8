/*
 * Lists task states with implicit values counting up from 0, so Waiting is the default and
 * reordering members changes their numbers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Lorralor.Assemble.View.Controls
{
    public enum TaskOperations
    {
        Waiting,
        Downloading,
        Saving,
        Uploading,
        Succedeed,
        Failure,
        Opening,
        Cloning,
        Processing,
    }
}
