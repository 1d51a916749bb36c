// Meters on a serial line: no class yet (ModbusDevice imports the namespace, the Modbus meters
// are read over TCP only).
namespace Valnelix.ExternalDevices.Generic.Serial
{
}
