/*
 * Stand-in for user32's RegisterDeviceNotification and UnregisterDeviceNotification, which
 * Win32SDK's RegisterForUsbEvents and UnregisterForUsbEvents call. No window gets messages
 * here: it only hands out and takes back notification handles. Built into libuser32.so.
 */
#include <stdint.h>

#define DEVTYP_DEVICEINTERFACE 5
#define BROADCAST_SIZE 540 /* Size, DeviceType, Reserved, ClassGuid, 256 UTF-16 characters */
#define MAX_HANDLES 256

/* the marshalled head of Win32SDK.DeviceBroadcastInterface */
typedef struct { int32_t Size, DeviceType, Reserved; } BROADCAST_HEAD;

static uint8_t g_registered[MAX_HANDLES + 1];
static int g_nLast;

void *RegisterDeviceNotification(void *hwnd, const BROADCAST_HEAD *pInterface, uint32_t nFlags)
{
	if (hwnd == 0 || pInterface == 0 || pInterface->Size != BROADCAST_SIZE
			|| pInterface->DeviceType != DEVTYP_DEVICEINTERFACE || g_nLast == MAX_HANDLES)
		return 0;
	g_registered[++g_nLast] = 1;
	return (void *)(intptr_t)g_nLast;
}

int UnregisterDeviceNotification(void *hHandle)
{
	intptr_t n = (intptr_t)hHandle;
	if (n < 1 || n > g_nLast || !g_registered[n])
		return 0;
	g_registered[n] = 0;
	return 1;
}
