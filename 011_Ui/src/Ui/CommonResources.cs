/*
 * Code-behind for a resource dictionary with no logic of its own.
 */
namespace Ui {
public sealed partial class CommonResources : System.Windows.ResourceDictionary {
public CommonResources() {
}
}
}
