using System;

namespace Valnelix.Dal
{
    /// <summary>
    /// A firmware image waiting for a module (PWModule.FirmwareUpdate); the update wizard and
    /// Valnelix.Core.FirmwareUpdate fill it in.
    /// </summary>
    public class PWFirmwareUpdate
    {
    }
}
