/*
 * Keeps a process-wide registry of components guarded by one critical section, hands out ids, and
 * attaches listeners by command processor. Each new registration restarts a five-second timer, so
 * OnRegistrationFinished fires once registrations have gone quiet for five seconds.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;

namespace DorraRix
{
  public class ComponentUtil
  {
    public static event EventHandler OnRegistrationFinished;

    /// <summary>
    /// This counter only ever increments, so ids are not reused after Unregister; the first
    /// registered component gets 1.
    /// </summary>
    private static int componentID = 0;
    private static List<Component> components = null;
    private static CCriticalSection @lock = null;
    private static CTimer debounceTimer = null;

    static ComponentUtil()
    {
      @lock = new CCriticalSection();
      components = new List<Component>();
    }

    public static void Register(Component me)
    {
      try
      {
        @lock.Enter();
        // A component already in the list is ignored: it keeps its id and does not restart the
        // timer.
        if (!components.Contains(me))
        {
          componentID++;
          me.id = componentID;
          components.Add(me);
          ResetDebounceTimer();
        }
      }
      catch (Exception)
      {
        // do nothing
      }
      finally
      {
        @lock.Leave();
      }
    }

    public static void Unregister(Component me)
    {
      try
      {
        @lock.Enter();
        if (me != null && components.Contains(me))
        {
          components.Remove(me);
        }
      }
      catch (Exception)
      {
        // do nothing
      }
      finally
      {
        @lock.Leave();
      }
    }

    public static List<Component> GetComponents(ushort commandProcessor)
    {
      try
      {
        @lock.Enter();
        // FindAll returns a new list, so callers can enumerate it after the lock is released.
        return components.FindAll(x => x.commandProcessor == commandProcessor);
      }
      catch (Exception)
      {
        return null;
      }
      finally
      {
        @lock.Leave();
      }
    }

    public static void RegisterComponentListener(IComponentListener requester)
    {
      try
      {
        @lock.Enter();
        // requester.listenerID is compared with each component's commandProcessor, so a listener
        // only reaches components of the same processor.
        List<Component> components = GetComponents(requester.listenerID);
        foreach (Component component in components)
        {
          component.RegisterComponentListener(requester);
        }
      }
      catch (Exception)
      {
        // do nothing
      }
      finally
      {
        @lock.Leave();
      }
    }

    private static void StartDebounceTimer()
    {
      if (debounceTimer == null)
      {
        // The callback runs after 5000 ms.
        debounceTimer = new CTimer(OnDebounceTimerElasped, 5000);
      }
    }

    private static void StopDebounceTimer()
    {
      if (debounceTimer != null)
      {
        debounceTimer.Stop();
        debounceTimer.Dispose();
        debounceTimer = null;
      }
    }

    private static void ResetDebounceTimer()
    {
      StopDebounceTimer();
      StartDebounceTimer();
    }

    private static void OnDebounceTimerElasped(object sender)
    {
      EventHandler handler = OnRegistrationFinished;
      if (handler != null)
      {
        // The event is raised with a null sender and null arguments, from the timer callback and
        // outside the registry lock.
        handler(null, null);
      }
    }

  }
}
