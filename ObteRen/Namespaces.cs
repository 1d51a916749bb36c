// Namespaces that the pages import but no type of which is in the library (an empty namespace of
// another assembly is not seen here).
namespace Valnelix.UI.Wizard.Pages { }
