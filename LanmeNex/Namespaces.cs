// Namespaces that the pages import but no type of which is in the tree (an empty namespace of the
// library is not seen by another assembly).
namespace Valnelix.Core.Settings { }
