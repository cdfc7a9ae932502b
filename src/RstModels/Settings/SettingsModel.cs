/*
 * Tracks two settings and reports changes to them: whether toast notifications are enabled, and
 * whether rebuild-on-hot-insert is on for the controllers that qualify for it. The constructor
 * reads the notification state once and then starts a one-second poll that compares the live value
 * with that stored one. When they differ, the poll raises SettingsStatusUpdated. Dispose cancels
 * the poll through the shared cancellation source. Setting rebuild-on-hot-insert walks the
 * qualifying controllers, stops at the first failure, and then refreshes the shared data.
 */
using Autofac.Features.AttributeFilters;
using RST.Types;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstInterfaces.Settings;
using RstInterfaces.Verifiers;
using RstInterfaces.Utils;
using RstUtils;
using RstUtils.Verifiers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RstModels.Settings
{
    public class SettingsModel : ISettingsModel
    {
        private CancellationTokenSource _cancellationSource;

        private IRefreshAction _refreshAction;
        private IControllerActions _controllerActions;
        private Func<IEnumerable<IDiskModel>> _diskModelsFunc;
        private Func<IEnumerable<IControllerModel>> _controllerModelsFunc;
        private IVerifier<(ControllerFeaturesEnum feature, uint controllerId)> _featuresVerifier;
        private IToast _toast;
        private ISettingsOpener _settingsOpener;

        public bool? IsNotificationStatusEnabled { get; private set; }

        /// <summary>
        /// Only the first qualifying controller's flag is reported; with no qualifying controller,
        /// FirstOrDefault yields null and so does the property.
        /// </summary>
        public bool? IsAutomaticRebuildOnHotPlugEnabled => GetControllersWithRohiSupport().FirstOrDefault()?.ROHIEnabled;
        public event EventHandler SettingsStatusUpdated;

        public SettingsModel(IRefreshAction refreshAction,
                             IControllerActions controllerActions,
                             Func<IEnumerable<IDiskModel>> diskModelsFunc,
                             Func<IEnumerable<IControllerModel>> controllerModelsFunc,
                             [KeyFilter(VerifiersEnum.ControllerFeatureVerifier)] IVerifier<(ControllerFeaturesEnum feature, uint controllerId)> featuresVerifier,
                             IToast toast,
                             ISettingsOpener settingsOpener)
        {
            _refreshAction = refreshAction;
            _controllerActions = controllerActions;
            _diskModelsFunc = diskModelsFunc;
            _controllerModelsFunc = controllerModelsFunc;
            _featuresVerifier = featuresVerifier;
            _toast = toast;
            _settingsOpener = settingsOpener;

            // Seeding the stored value here means the first poll raises the event only if the
            // state actually changed.
            IsNotificationStatusEnabled = _toast.IsEnabled();

            _cancellationSource = new CancellationTokenSource();
            // Must follow creation of the cancellation source, because StartCheckingStatus reads
            // its token.
            StartCheckingStatus();
        }

        public void OpenNotificationsSettings()
        {
            _settingsOpener.OpenSettings();
        }

        /// <summary>
        /// Returns true when no controller qualifies. After a controller returns false, the loop
        /// exits and later controllers are not attempted.
        /// </summary>
        public async Task<bool> SetAutomaticRebuildOnHotPlugStatus(bool enable)
        {
            bool resultOfRohiSetState = true;
            var controllersWithRohiSupport = GetControllersWithRohiSupport();

            foreach (var controller in controllersWithRohiSupport)
            {
                if (!resultOfRohiSetState)
                {
                    break;
                }

                resultOfRohiSetState = await _controllerActions.RebuildOnHotAction.InvokeAsyc((controller, enable));
            }

            // Runs whether or not the loop succeeded, so models also reflect partial changes.
            await _refreshAction.TryRefreshData();

            return resultOfRohiSetState;
        }

        public void Dispose()
        {
            _cancellationSource.Cancel(false);
        }

        /// <summary>
        /// Started without being awaited by the constructor; UpdateSettingsStatus runs every second
        /// until Dispose cancels the token.
        /// </summary>
        private async void StartCheckingStatus()
        {
            await PeriodicTask.Run(TimeSpan.FromSeconds(1),
                                   _cancellationSource.Token,
                                   UpdateSettingsStatus);
        }

        private void UpdateSettingsStatus()
        {
            var isToastNotificationEnabled = _toast.IsEnabled();

            if (IsNotificationStatusEnabled != isToastNotificationEnabled)
            {
                IsNotificationStatusEnabled = isToastNotificationEnabled;
                SettingsStatusUpdated?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Lazily filtered, so each enumeration calls the controller delegate and the feature
        /// verifier again. A controller qualifies only if it is PCI-embedded, passes the
        /// RebuildOnHotInsert feature check, and has at least one disk.
        /// </summary>
        private IEnumerable<IControllerModel> GetControllersWithRohiSupport()
        {
            return _controllerModelsFunc().Where(x => x.ControllerType == ControllerTypeEnum.RaidControllerPciEmbedded &&
                    _featuresVerifier.Validate((ControllerFeaturesEnum.RebuildOnHotInsert, x.Id)) &&
                    x.DiskList.Any());
        } 
    }
}
