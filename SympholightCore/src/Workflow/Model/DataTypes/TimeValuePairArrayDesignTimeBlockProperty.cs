using SympholightCore.Workflow.Model.Descriptors;
using System;

namespace SympholightCore.Workflow.Model.DataTypes
{
    /// <summary>
    /// A design-time property for TimeValuePairs.
    /// </summary>
    internal sealed class TimeValuePairArrayDesignTimeBlockProperty : DesignTimeBlockProperty<TimeValuePair[]>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeValuePairArrayDesignTimeBlockProperty"/> class.
        /// </summary>
        /// <param name="propertyDescriptor">The property descriptor.</param>
        /// <param name="owner">The owner.</param>
        /// <param name="initialValue">The initial value.</param>
        public TimeValuePairArrayDesignTimeBlockProperty(BlockPropertyDescriptor<TimeValuePair[], TimeValuePair[]> propertyDescriptor, IDesignTimeBlock owner, TimeValuePair[] initialValue) :
            base(propertyDescriptor, owner, initialValue)
        {
        }

        ///<summary>
        ///Determines whether the specified object instances are considered equal.
        ///</summary>
        ///
        ///<returns>
        ///true if the objects are the same instance or if both are null references or objects that have the same value; otherwise, false.
        ///</returns>
        ///
        ///<param name="objA">The first object to compare. </param>
        ///<param name="objB">The second object to compare. </param>
        public override bool Equals(object objA, object objB)
        {
            // Any object that is not a TimeValuePair array becomes null here, so it never compares
            // equal to anything.
            var a = objA as TimeValuePair[];
            var b = objB as TimeValuePair[];
            // Two null references also return false, and arrays of different runtime types count
            // as unequal even with equal elements.
            if (a == null || b == null || objB.GetType() != objA.GetType() || a.Length != b.Length)
            {
                return false;
            }
            for (int i = 0; i < a.Length; ++i)
            {
                // Elements are compared through TimeValuePair.Equals, so a null element in the
                // first array throws instead of comparing.
                if (!a[i].Equals(b[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
