/*
 * Exposes five collections: disks not in any array, arrays, unpopulated ports, Optane controllers
 * and ATAPI devices. Each comes from a factory delegate that is invoked at construction and again
 * whenever the refresh action raises DataRefreshed. After a refresh, Reload tells listeners to
 * read the properties again. Rescan only asks the refresh action to refresh, and the new data
 * arrives through that event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Base;
using RstInterfaces.Components;
using RstInterfaces.Manage;

namespace RstModels.Manage
{
    public class ManageModel : IManageModel, IRefreshable
    {
        /// <summary>
        /// An ArrayId of 0 marks a disk that belongs to no array, and only such disks are kept in
        /// DiskModels.
        /// </summary>
        private const uint NoArrayIdAttached = 0;

        private IEnumerable<IDiskModel> _diskModels;
        private IEnumerable<IArrayModel> _arrayModels;
        private IEnumerable<IPortModel> _portModels;
        private IEnumerable<IOptaneControllerModel> _optaneControllerModels;
        private IEnumerable<IATAPIDeviceModel> _atapiDeviceModels;
        private Func<IEnumerable<IDiskModel>> _diskModelsFunc;
        private Func<IEnumerable<IArrayModel>> _arrayModelsFunc;
        private Func<IEnumerable<IPortModel>> _portModelsFunc;
        private Func<IEnumerable<IOptaneControllerModel>> _optaneControllerModelsFunc;
        private Func<IEnumerable<IATAPIDeviceModel>> _atapiDeviceModelsFunc;
        private IRefreshAction _refreshAction;

        public ManageModel(Func<IEnumerable<IDiskModel>> diskModelsFunc,
            Func<IEnumerable<IArrayModel>> arrayModelsFunc,
            Func<IEnumerable<IPortModel>> emptyPortModelsFunc,
            IRefreshAction refreshAction,
            Func<IEnumerable<IOptaneControllerModel>> optaneControllerModelsFunc,
            Func<IEnumerable<IATAPIDeviceModel>> atapDevicesModelsFunc)
        {
            this._refreshAction = refreshAction;

            _diskModelsFunc = diskModelsFunc;
            _arrayModelsFunc = arrayModelsFunc;
            _portModelsFunc = emptyPortModelsFunc;
            _optaneControllerModelsFunc = optaneControllerModelsFunc;
            _atapiDeviceModelsFunc = atapDevicesModelsFunc;

            // The Where filter is deferred, so it is applied again on each enumeration of
            // DiskModels.
            _diskModels = _diskModelsFunc.Invoke().Where(disk => disk.ArrayId == NoArrayIdAttached);
            _arrayModels = _arrayModelsFunc.Invoke();
            _portModels = _portModelsFunc.Invoke().Where(portModel => !portModel.IsPopulated);
            _optaneControllerModels = _optaneControllerModelsFunc.Invoke();
            _atapiDeviceModels = _atapiDeviceModelsFunc.Invoke();
            // From here on, every DataRefreshed from the refresh action rebuilds all five
            // collections through RefreshData.
            _refreshAction.DataRefreshed += RefreshData;
        }

        public IEnumerable<IDiskModel> DiskModels => _diskModels;
        public IEnumerable<IArrayModel> ArrayModels => _arrayModels;
        public IEnumerable<IPortModel> PortModels => _portModels;
        public IEnumerable<IOptaneControllerModel> OptaneControllerModels => _optaneControllerModels;
        public IEnumerable<IATAPIDeviceModel> ATAPIDeviceModels => _atapiDeviceModels;
        public event EventHandler Reload;

        /// <summary>
        /// Uses the same factories and filters as the constructor. Reload is raised only after all
        /// five collections are replaced.
        /// </summary>
        public void RefreshData(object sender, EventArgs args)
        {
            _diskModels = _diskModelsFunc.Invoke().Where(disk => disk.ArrayId == NoArrayIdAttached);
            _arrayModels = _arrayModelsFunc.Invoke();
            _portModels = _portModelsFunc.Invoke().Where(portModel => !portModel.IsPopulated);
            _optaneControllerModels = _optaneControllerModelsFunc.Invoke();
            _atapiDeviceModels = _atapiDeviceModelsFunc.Invoke();
            Reload?.Invoke(this, new EventArgs());
        }

        public void Rescan()
        {
            // New data arrives through the DataRefreshed handler, not from this call.
            _refreshAction.TryRefreshData();
        }
    }
}
