/*
 * Holds one request to get, modify or set a property as a plain mutable record. The constructor
 * fills every member, and the properties only read or write their fields with no checks, so a null
 * property id or a None job is stored as given.
 */
using B;

namespace A
{
   internal sealed class PropertyJob
   {
      public enum JobType : int
      {
         /// <summary>
         /// None is zero, so it is also the default value of an unset JobType.
         /// </summary>
         None = 0,
         Get = 1,
         Modify = 2,
         Set = 3
      }

      /// <summary>
      /// Value defaults to null and ForceExecution to false, so a caller can pass only the job type
      /// and property id.
      /// </summary>
      public PropertyJob (
         JobType job, string propertyId,
         object value = null,
         LH.XH changePriorityAfterExecJob = LH.XH.K,
         bool forceExecution = false)
      {
         this.Job = job;
         this.PropertyId = propertyId;
         this.Value = value;
         this.ChangePriorityAfterExecJob = changePriorityAfterExecJob;
         this.ForceExecution = forceExecution;
      }

      JobType job;
      public JobType Job
      {
         get => job;
         set => job = value;
      }

      string propertyId;
      public string PropertyId
      {
         get => propertyId;
         set => propertyId = value;
      }

      object jobValue;
      public object Value
      {
         get => jobValue;
         set => jobValue = value;
      }

      LH.XH changePriorityAfterExecJob;
      public LH.XH ChangePriorityAfterExecJob
      {
         get => changePriorityAfterExecJob;
         set => changePriorityAfterExecJob = value;
      }
      /// <summary>
      /// A plain public field, unlike the other members, but the constructor sets it in the same
      /// way.
      /// </summary>
      public bool ForceExecution;
   }
}
