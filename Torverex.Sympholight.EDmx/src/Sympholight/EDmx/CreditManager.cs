using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Torverex.Base;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.DistributedData;

namespace Torverex.Sympholight.EDmx
{
    /// <summary>
    /// This class specifies the credit allocation policy.
    /// </summary>
    public sealed class CreditManager : IDisposable
    {
        /// <summary>
        /// The settings are resolved from the container when the field is initialised, which runs
        /// before the constructor body subscribes to them.
        /// </summary>
        private readonly DmxCreditSettings _settings = IoC.Get<DmxCreditSettings>();
        private readonly ConcurrentDictionary<DistributedRepository, IReadOnlyCollection<ICreditConsumer>> _creditConsumerDictionary =
            new ConcurrentDictionary<DistributedRepository, IReadOnlyCollection<ICreditConsumer>>();

        /// <summary>
        /// Creates a new instance of the CreditManager
        /// </summary>
        public CreditManager()
        {
            // The settings hold this handler until Dispose removes it. Without that, the settings
            // keep this instance alive and keep triggering recalculations.
            _settings.DmxCreditsChanged += OnExistingCreditsChanged;
        }

        /// <summary>
        /// The number of existing premium credits in the system.
        /// </summary>
        public int ExistingCredits => _settings.DmxCredits;

        /// <summary>
        /// The number of free premium credits in the system.
        /// </summary>
        public int FreeCredits { get; private set; }

        /// <summary>
        /// The number of premium credits assigned.
        /// </summary>
        public int CreditsInUse { get; private set; }

        /// <summary>
        /// The number of additional premium credits that are needed.
        /// </summary>
        public int AdditionalCreditsNeeded { get; private set; }

        /// <summary>
        /// Event that fires when the list of assigned credits changes.
        /// </summary>
        public event EventHandler<ValueEventArgs<(DistributedRepository Repository, IReadOnlyCollection<ICreditConsumer> AssignedConsumers)>> AssignedCreditsChanged;

        /// <summary>
        /// Event that fires when the total number of premium credits changes.
        /// </summary>
        public event EventHandler UsedCreditsChanged;

        /// <summary>
        /// Disposes this instance
        /// </summary>
        public void Dispose()
        {
            _settings.DmxCreditsChanged -= OnExistingCreditsChanged;
        }

        /// <summary>
        /// Assigns credits as needed.
        /// </summary>
        private void AssignCredits()
        {
            var freeCredits = ExistingCredits;
            var creditsUsed = 0;
            var additionalCreditsNeeded = 0;

            // Credits go first-come in enumeration order across repositories, then in collection
            // order within each one. ConcurrentDictionary does not specify its enumeration order,
            // so which repository's consumers win when credits run short can vary.
            foreach (var entry in _creditConsumerDictionary)
            {
                var acceptedConsumers = new List<ICreditConsumer>();

                foreach (var consumer in entry.Value)
                {
                    // Consumers that are not credit-enabled neither use a credit nor count as
                    // needing one.
                    if (consumer.IsCreditEnabled)
                    {
                        if (creditsUsed < freeCredits)
                        {
                            acceptedConsumers.Add(consumer);
                            creditsUsed++;
                        }
                        else
                        {
                            additionalCreditsNeeded++;
                        }
                    }
                }

                // This fires for every repository on every recalculation, with a newly built list,
                // even when nothing changed for that repository.
                AssignedCreditsChanged?.Invoke(this, new ValueEventArgs<(DistributedRepository, IReadOnlyCollection<ICreditConsumer>)>(
                    (entry.Key, acceptedConsumers.AsReadOnly())));
            }

            CreditsInUse = creditsUsed;
            AdditionalCreditsNeeded = additionalCreditsNeeded;
            // Example: with 10 credits and 7 enabled consumers, 7 are in use and 3 are free. With
            // 12 enabled consumers, 10 are in use, 2 are needed and 0 are free.
            FreeCredits = (AdditionalCreditsNeeded > 0) ? 0 : (freeCredits - creditsUsed);
            UsedCreditsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Event handler that fires when the list of assigned credits changes.
        /// </summary>
        internal void OnAssignedCreditsChanged(DistributedRepository repository, IReadOnlyCollection<ICreditConsumer> consumer)
        {
            // This replaces the repository's whole collection. IsCreditEnabled is read again on
            // every recalculation.
            _creditConsumerDictionary[repository] = consumer;
            AssignCredits();
        }

        /// <summary>
        /// Event handler that fires when the total number of premium credits changes.
        /// </summary>
        private void OnExistingCreditsChanged(object _, ValueChangedEventArgs<int> __)
        {
            // With no repositories stored, nothing is recalculated and the counts keep their
            // previous values. Writing to a ConcurrentDictionary while enumerating it does not
            // throw.
            foreach (var entry in _creditConsumerDictionary)
            {
                // Each call runs a full AssignCredits, so n repositories cause n recalculations
                // and n rounds of events.
                OnAssignedCreditsChanged(entry.Key, entry.Value);
            }
        }
    }
}
