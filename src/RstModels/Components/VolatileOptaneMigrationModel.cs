/*
 * Presents the progress counters of an Optane migration by reading each one from the wrapped
 * protocol record on every access. The values therefore follow that record rather than a snapshot
 * taken at construction.
 */
using Protocol = RST.Types;
using RstInterfaces.Components;
using System;

namespace RstModels.Components
{
    ///<inheritdoc/>
    public class VolatileOptaneMigrationModel:IVolatileOptaneMigrationModel,IUpdatable
    {
        private Protocol.IVolatileOptaneMigrationProgress _volatileOptaneMigrationProgress;
        ///<inheritdoc/>
        public VolatileOptaneMigrationModel(Protocol.IVolatileOptaneMigrationProgress volatileOptaneMigrationProgress)
        {
            // The record is stored without a null check, so with null every getter would throw
            // NullReferenceException when read.
            _volatileOptaneMigrationProgress = volatileOptaneMigrationProgress;
        }
        public event EventHandler Updated;

       ///<inheritdoc/>
        public uint ControllerScsiHost
        {
            get
            {
                return _volatileOptaneMigrationProgress.ControllerScsiHost;
            }
        }
        
       ///<inheritdoc/>
        public uint InitialMigrationProgress
        {
            get
            {
                // Like the other counters, this value is not cached, so two reads can differ if
                // the wrapped record changes in between.
                return _volatileOptaneMigrationProgress.InitialMigrationProgress;
            }
        }
        
       ///<inheritdoc/>
        public uint InitialBlockMigrationProgress
        {
            get
            {
                return _volatileOptaneMigrationProgress.InitialBlockMigrationProgress;
            }
        }
        ///<inheritdoc/>
        public uint InitialBootOptimizationProgress
        {
            get
            {
                return _volatileOptaneMigrationProgress.InitialBootOptimizationProgress;
            }
        }
    }
}
