/*
 * Raises schedule-change notifications through a remotable object: Fire wraps a change kind,
 * schedule id and optional parameters in a ManagerEventArg and invokes OnScheduleChanged. If
 * nobody has subscribed, the call does nothing.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.Remoting;

namespace Elysium.K2.AutoRegister.Remoting
{
  public class ManagerEvent : MarshalByRefObject
  {
    public enum ManagerEventType
    {
      Created,
      Updated,
      Deleted,
      Enabled,
      Disabled,
      ManualExecutionRequested
    }

    public event Action<ManagerEventArg> OnScheduleChanged;

    // No lease: the published object stays for as long as the service listens.
    public override object InitializeLifetimeService()
    {
      return null;
    }

    public void Fire(ManagerEventType eventType, int scheduleId, NameValueCollection parameters = null)
    {
      OnScheduleChanged?.Invoke(new ManagerEventArg(eventType, scheduleId, parameters));
    }

    public class ManagerEventArg : EventArgs
    {
      public ManagerEventType Type { get; set; }
      public int ScheduleId { get; set; }

      public NameValueCollection Parameters { get; set; }

      public ManagerEventArg(ManagerEventType eventType, int scheduleId)
        : this(eventType, scheduleId, null)
      {
      }

      public ManagerEventArg(ManagerEventType eventType, int scheduleId, NameValueCollection parameters)
      {
        Type = eventType;
        ScheduleId = scheduleId;

        // Parameters is never null, so handlers need no null check, and the arguments get their
        // own copy of the caller's entries.
        Parameters = new NameValueCollection();

        if (parameters != null)
        {
          foreach(string parameter in parameters.Keys)
          {
            // The indexer joins multiple values with commas, so a key added as 1 and then 2
            // arrives as the single value "1,2".
            Parameters[parameter] = parameters[parameter];
          }
        }
      }
    }
  }
}
