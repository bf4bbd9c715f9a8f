/*
 * Holds one job entry: an EBA job kind, a property id, an optional value, an HZ.SW priority kept
 * as ChangePriorityAfterExecJob, and the flag H. The constructor defaults the value to null, the
 * priority to HZ.SW.H and the flag to false.
 */
using System;

namespace A
{
    internal sealed class BBA
    {
        private EBA job;
        private String propertyId;
        private Object jobValue;
        private HZ.SW priority;

        /// <summary>
        /// A public field, unlike the other members; set from the constructor's flag and writable
        /// afterwards.
        /// </summary>
        public Boolean H = false;

        /* Constructor */
        public BBA(EBA job, String prop, Object value = null, HZ.SW priority = HZ.SW.H, Boolean flag = false)
        {
            this.Job = job;
            this.PropertyId = prop;
            this.Value = value;
            this.ChangePriorityAfterExecJob = priority;
            H = flag;
        }

        /* Properties */
        public EBA Job
        {
            get
            {
                return job;
            }
            set
            {
                job = value;
            }
        }
        public String PropertyId
        {
            get
            {
                return propertyId;
            }
            set
            {
                propertyId = value;
            }
        }
        public Object Value
        {
            get
            {
                return jobValue;
            }
            set
            {
                jobValue = value;
            }
        }
        public HZ.SW ChangePriorityAfterExecJob
        {
            get
            {
                return priority;
            }
            set
            {
                priority = value;
            }
        }

        public enum EBA
        {
            H, E, I, K
        }
    }
}
