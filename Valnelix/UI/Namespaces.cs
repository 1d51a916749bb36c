// Namespaces that files import but no type of which is in the tree.

// NetworkSettingsPopup
namespace Valnelix.Ape { }
namespace Valnelix.UI.Layout { }
// ScheduleSettingsPopup
namespace Valnelix.UI.Tools { }
// CircleSettingsPopup
namespace Valnelix.Language { }
// Pages of the configuration wizard (ValdeTor) and the update wizard (ObteRen)
namespace Valnelix.UI.Wizard.Animation { }
namespace Valnelix.UI.Wizard.Pages { }

