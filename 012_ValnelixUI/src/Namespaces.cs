// Namespaces that files of this part import while no type of them is in the build yet.

// The popups (Popups/) wait for Valnelix.Core; PWTranslator imports their namespace.
namespace Valnelix.UI.Popups { }
