using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Results
{
    /// <summary>
    /// The answer to a feature set query: the module's MAC id and the features it supports.
    /// </summary>
    public class PWGetFeatureSetResult : PWCommandResult
    {
        public ulong MacId { get; private set; }
        public PWFeatureSet SupportedFeatureSet { get; private set; }

        internal PWGetFeatureSetResult(ulong pvMacId, PWFeatureSet pvFeatureSet)
        {
            MacId = pvMacId;
            SupportedFeatureSet = pvFeatureSet;
        }
    }
}
