// Namespaces that files of this part import but no type of which is in the tree.

// NetworkSettingsPopup
namespace Valnelix.Ape { }
namespace Valnelix.UI.Layout { }
// ScheduleSettingsPopup
namespace Valnelix.UI.Tools { }
// CircleSettingsPopup
namespace Valnelix.Language { }

// The popups (Popups/) wait for Valnelix.Core; PWTranslator imports their namespace.
namespace Valnelix.UI.Popups { }
