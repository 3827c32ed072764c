/*
 * Phone features the shared code asks the platform about (Android: FeatureService): Wi-Fi,
 * location, the permissions BLE and Wi-Fi need, and the Wi-Fi network the phone is on.
 */
namespace XF_BrileRix.Services
{
    public interface IFeatureService
    {
        bool IsWifiAvailable();
        bool IsLocationAvailable();
        void OpenLocationSetting();
        bool LocationPermisson();
        bool BlePermission();
        bool TryToGetPermissions(bool bt, bool wifi, bool foregroundService, bool force);
        string GetCurrentWifiSSID();
    }
}
