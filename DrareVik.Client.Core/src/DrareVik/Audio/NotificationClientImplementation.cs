/*
 * Implements NAudio's device-notification interface by forwarding only state changes to a settable
 * delegate. Device additions, removals, default-device changes and property changes are ignored.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace DrareVik.Audio
{
    /// <summary>Passes on the audio endpoints' state changes (a device plugged in, unplugged, enabled, disabled).</summary>
    public class NotificationClientImplementation : IMMNotificationClient
    {
        /// <summary>
        /// A public field set by the owner. While it is null, state changes are dropped. It runs on
        /// whichever thread calls OnDeviceStateChanged.
        /// </summary>
        public Action<string, DeviceState> OnDeviceStateChangedDelegate;

        public void OnDeviceStateChanged(string deviceId, DeviceState newState) => OnDeviceStateChangedDelegate?.Invoke(deviceId, newState);

        public void OnDeviceAdded(string pwstrDeviceId) { }

        public void OnDeviceRemoved(string deviceId) { }

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId) { }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key) { }
    }
}
