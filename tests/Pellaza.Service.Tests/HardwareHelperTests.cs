/*
 * Checks which WMI serial the hardware ID comes from, setting each one as the environment variable
 * named after its class and property.
 */
using Xunit;

namespace Pellaza.Service.Tests
{
    [CollectionDefinition(nameof(HardwareHelperTests), DisableParallelization = true)]
    public class HardwareHelperCollection { }

    // Sets the variables that the WMI stand-in answers from, so no other test runs beside it.
    [Collection(nameof(HardwareHelperTests))]
    public class HardwareHelperTests
    {
        private static void SetWmi(string? bios, string? board, string? uuid)
        {
            Environment.SetEnvironmentVariable("Win32_BIOS_SerialNumber", bios);
            Environment.SetEnvironmentVariable("Win32_BaseBoard_SerialNumber", board);
            Environment.SetEnvironmentVariable("Win32_ComputerSystemProduct_UUID", uuid);
        }

        /// <summary>
        /// Rows trace the fallback: a BIOS serial gives BIOS-SN-1; the placeholder BIOS text falls
        /// through to MB- plus the board serial; without both, UUID- plus the UUID; with none,
        /// WIN-UNKNOWN- plus the machine name.
        /// </summary>
        [Theory]
        [InlineData("SN-1", "BOARD-1", "UUID-1", "BIOS-SN-1")]
        [InlineData("To be filled by o.e.m.", "BOARD-1", "UUID-1", "MB-BOARD-1")]
        [InlineData(null, null, "1234", "UUID-1234")]
        [InlineData(null, null, null, null)]
        public void HardwareIdTakesBiosThenBaseboardThenUuid(string? bios, string? board, string? uuid, string? expected)
        {
            SetWmi(bios, board, uuid);
            try
            {
                Assert.Equal(expected ?? "WIN-UNKNOWN-" + Environment.MachineName, HardwareHelper.GetHardwareId());
            }
            finally
            {
                // Null deletes each variable, leaving no WMI object for later tests.
                SetWmi(null, null, null);
            }
        }
    }
}
