/*
 * Feeds Optane migration progress to the ProgressPolling base class, reading it through the
 * supplied function, which is called again on every read.
 */
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RstModels.ActivityManagement.Polling
{
    /// <summary>
    /// Polls the progress of the Optane migration.
    /// </summary>
    public class OptanePolling : ProgressPolling, IPolling
    {
        private Func<IEnumerable<IVolatileOptaneMigrationModel>> _migrationModelsFunc;

        public OptanePolling(Func<IEnumerable<IVolatileOptaneMigrationModel>> migrationModelsFunc)
        {
            _migrationModelsFunc = migrationModelsFunc;
        }

        public void Start()
        {
            StartPolling();
        }

        protected override uint? ReadProgress()
        {
            // Only the first migration model is used; an empty list gives null progress rather
            // than an error.
            return _migrationModelsFunc().FirstOrDefault()?.InitialMigrationProgress;
        }
    }
}
