namespace Valnelix.UI.Wizard
{
    /// <summary>
    /// Data that the pages of one wizard share; each wizard derives its own.
    /// </summary>
    public class WizardData
    {
    }
}
