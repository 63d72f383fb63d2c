using System;
using Microsoft;
using Xunit;

namespace DeviceSDK.Tests
{
    /// <summary>
    /// Win32SDK's USB device notifications, on the user32 stand-in in stubs/.
    /// </summary>
    public class UsbEventsTests
    {
        [Fact]
        public void RegisterThenUnregisterForUsbEvents()
        {
            IntPtr hNotify = Win32SDK.RegisterForUsbEvents(new IntPtr(0x1234), Guid.NewGuid());
            Assert.NotEqual(IntPtr.Zero, hNotify);
            Assert.True(Win32SDK.UnregisterForUsbEvents(hNotify));
            Assert.False(Win32SDK.UnregisterForUsbEvents(hNotify));
        }
    }
}
