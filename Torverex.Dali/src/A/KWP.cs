/*
 * Plain data holder pairing a PWP job kind with a property id, an optional value (null by
 * default), a DH.TH setting (default DH.TH.P) and flag P (default false); the constructor sets all
 * of them and checks none.
 */
namespace A
{
    internal sealed class KWP
    {
      public bool P;

      public KWP(PWP job, string propertyId, object value = null, DH.TH changePriorityAfterExecJob = DH.TH.P, bool flag = false)
      {
        Job = job;
        PropertyId = propertyId;
        Value = value;
        ChangePriorityAfterExecJob = changePriorityAfterExecJob;
        P = flag;
      }

      public PWP Job { get; set; }

      public string PropertyId { get; set; }

      public object Value { get; set; }

      public DH.TH ChangePriorityAfterExecJob { get; set; }

      public enum PWP
      {
        P,
        K,
        W,
        S,
      }
    }
}
