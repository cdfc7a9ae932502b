/*
 * Exposes two settings as nullable flags and raises SettingsStatusUpdated when they change; the
 * hot-plug rebuild flag is set asynchronously and returns a boolean result.
 */
using System;
using System.Threading.Tasks;

namespace RstInterfaces.Settings
{
    public interface ISettingsModel : IDisposable
    {
        event EventHandler SettingsStatusUpdated;

        bool? IsNotificationStatusEnabled { get; }
        bool? IsAutomaticRebuildOnHotPlugEnabled { get; }

        void OpenNotificationsSettings();
        Task<bool> SetAutomaticRebuildOnHotPlugStatus(bool enable);
    }
}
