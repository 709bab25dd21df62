/*
 * Stand-in for the native libraries the program calls through DllImport on a host that has
 * none of them: user32 and kernel32 (window calls that do nothing), WclBlePluginCPP (the BLE
 * bridge: nothing is ever signalled, no adapter) and VideoWinRenderingPlugin(HLS) (the video
 * rendering plug-ins: no textures). One library, copied under each of those names.
 */
#include <stdint.h>
#include <stddef.h>
#include <unistd.h>

/* user32 / kernel32: there is no window system to call. */
void *GetActiveWindow(void) { return NULL; }
void *GetForegroundWindow(void) { return NULL; }
int SetForegroundWindow(void *window) { return 0; }
int ShowWindow(void *window, int command) { return 0; }
void *FindWindowEx(void *parent, void *after, const char *windowClass, const char *title) { return NULL; }
void *FindWindowExA(void *parent, void *after, const char *windowClass, const char *title) { return NULL; }
void *FindWindowExW(void *parent, void *after, const void *windowClass, const void *title) { return NULL; }

uint32_t GetWindowThreadProcessId(void *window, uint32_t *processId)
{
    if (processId != NULL)
    {
        *processId = 0;
    }
    return 0;
}

int AttachThreadInput(uint32_t attach, uint32_t attachTo, int doAttach) { return 0; }
uint32_t GetCurrentThreadId(void) { return 0; }

/* WclBlePluginCPP: no Bluetooth objects exist, so a wait only ever times out. */
#define WCL_WAIT_TIMEOUT 258u
#define WCL_POLL_MS 100u

uint32_t WCLWait(void **handles, uint32_t count, uint32_t timeoutMs)
{
    uint32_t sleepMs = timeoutMs < WCL_POLL_MS ? timeoutMs : WCL_POLL_MS;
    if (sleepMs > 0)
    {
        usleep(sleepMs * 1000u);
    }
    return WCL_WAIT_TIMEOUT;
}

uint32_t WCLFlushApc(void) { return 0; }
void WCLSetApcSync(void) { }

/* No Bluetooth radio exists: opening one fails, so nothing can scan or connect. */
#define WCL_E_BLE_HARDWARE_NOT_AVAILABLE 0x00050001
#define WCL_E_BLE_NOT_CONNECTED 0x00050031

int32_t WCLManagerOpen(void **radio)
{
    *radio = NULL;
    return WCL_E_BLE_HARDWARE_NOT_AVAILABLE;
}

int32_t WCLManagerClose(void) { return 0; }
uint8_t WCLRadioIsOn(void *radio) { return 0; }
int32_t WCLWatcherStart(void *radio, void *info, void *uuid) { return WCL_E_BLE_HARDWARE_NOT_AVAILABLE; }
int32_t WCLWatcherStop(void) { return 0; }

int32_t WCLGattConnect(void *radio, int64_t address, void *changed, void **client)
{
    *client = NULL;
    return WCL_E_BLE_HARDWARE_NOT_AVAILABLE;
}

int32_t WCLGattDisconnect(void *client) { return WCL_E_BLE_NOT_CONNECTED; }
int32_t WCLGattReadServices(void *client, void *services) { return WCL_E_BLE_NOT_CONNECTED; }
int32_t WCLGattReadCharacteristics(void *client, void *service, void *characteristics) { return WCL_E_BLE_NOT_CONNECTED; }

int32_t WCLGattReadValue(void *client, void *characteristic, uint8_t *buffer, uint32_t size, uint32_t *length)
{
    *length = 0;
    return WCL_E_BLE_NOT_CONNECTED;
}

int32_t WCLGattSubscribe(void *client, void *characteristic) { return WCL_E_BLE_NOT_CONNECTED; }
int32_t WCLGattWriteValue(void *client, void *characteristic, const uint8_t *data, uint32_t length) { return WCL_E_BLE_NOT_CONNECTED; }

/* VideoWinRenderingPlugin and VideoWinRenderingPluginHLS: no GPU textures to fill. */
int PluginUpdateFrameTextureD3D11(void *texture, uint32_t textureIndex, int textureId) { return 0; }
void PluginUpdateFrameTextureDX2(void *texture) { }
void PluginCleanFrameTexture(void) { }
void PluginGetLumaTexId(void *luma, int textureId) { }
void PluginGetChromaTexId(void *chroma, int textureId) { }
void PluginGetFrameTexId(void *frame) { }
