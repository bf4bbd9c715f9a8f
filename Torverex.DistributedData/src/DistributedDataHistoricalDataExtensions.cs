using System;

namespace Torverex.DistributedData
{
    /// <summary>
    /// Provides extension methods on <see cref="IDistributedObjectProperty{TValueType}" /> and associated classes related to (short-term) storage and querying of historical data points.
    /// </summary>
    public static class DistributedDataHistoricalDataExtensions
    {
        /// <summary>
        /// Enables qualifying <see cref="DistributedObjectProperty{TValueType}"/> instances for being historized.
        /// 
        /// Changes to the value of the property are forwarded to the passed historical data accessor.
        /// </summary>
        /// <typeparam name="TValueType">The type of the data of the property.</typeparam>
        /// <param name="property">The property to be historized.</param>
        /// <param name="historicalDataAccessor">A historical data accessor to use to write the value changes.</param>
        /// <returns>Returns the passed <see cref="IDistributedObjectProperty{TValueType}"/> object.</returns>
        public static IDistributedObjectProperty<TValueType> EnableHistory<TValueType>(this IDistributedObjectProperty<TValueType> property, IHistoricalDataAccessor historicalDataAccessor)
            where TValueType : struct, IComparable, IComparable<TValueType>, IConvertible, IEquatable<TValueType>, IFormattable
        {
            // Only implementations of the internal interfaces can be wired up. Any other property
            // or accessor, including a null accessor, falls through silently and leaves the
            // property unchanged.
            if (property is IDistributedObjectPropertyInternal internalProperty
                && historicalDataAccessor is IHistoricalDataAccessorInternal historicalDataAccessorInternal)
            {
                // This replaces any accessor set before, so enabling history twice keeps only the
                // last accessor.
                internalProperty.SetHistoricalDataAccessor(historicalDataAccessorInternal);
            }
            // The same instance is returned so the call can be chained onto a registration.
            return property;
        }

        /// <summary>
        /// Disables writing back the property's value to the time series database.
        /// </summary>
        /// <typeparam name="TValueType">The type of the data of the property.</typeparam>
        /// <param name="property">The property to be historized.</param>
        /// <returns>Returns the passed <see cref="IDistributedObjectProperty{TValueType}"/> object.</returns>
        public static IDistributedObjectProperty<TValueType> DisableHistory<TValueType>(this IDistributedObjectProperty<TValueType> property)
            where TValueType : struct, IComparable, IComparable<TValueType>, IConvertible, IEquatable<TValueType>, IFormattable
        {
            if (property is IDistributedObjectPropertyInternal internalProperty)
            {
                // Passing null detaches the accessor, so later value changes are no longer
                // written.
                internalProperty.SetHistoricalDataAccessor(null);
            }
            return property;
        }

        /// <summary>
        /// Starts building a query for historical data points.
        /// </summary>
        public static HistoricalDataQuery StartQuery(this IHistoricalDataAccessor historicalDataAccessor)
        {
            // The accessor is passed on without a null check.
            return new HistoricalDataQuery(historicalDataAccessor);
        }
    }
}
