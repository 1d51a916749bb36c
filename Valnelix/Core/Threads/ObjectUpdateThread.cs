/*
 * Keeps one background thread, tracked in a static instance field, that receives object-update
 * notifications from PWClassObject and forwards each object to the matching PWCore update handler.
 * The handler registered at thread start only enqueues the object with a due time half a second
 * after its latest notification, so repeated updates while it is queued lead to one dispatch. The
 * loop hands due objects to PWCore by type and clears their IsUpdated flag. On exit it unregisters
 * the handler, releases the instance and flushes the storage cache.
 */
using System;
using System.Collections.Generic;
using Valnelix.Util;
using Valnelix.Dal;

namespace Valnelix.Core.Threads
{
  internal class ObjectUpdateThread : PWThread
  {
    /// <summary>
    /// Set by the constructor and cleared by StopThread or when the thread ends; every static entry
    /// point goes through it.
    /// </summary>
    private static ObjectUpdateThread _instance = null;

    public static bool IsRunning
    {
      get
      {
        // Any exception while checking the instance counts as not running.
        try
        {  // multiple threads 
          if (ObjectUpdateThread._instance != null && ObjectUpdateThread._instance.IsAlive)
          {
            return (true);
          }
        }
        catch (Exception)
        {
        }

        // also signal ending of thread as IsRunning == false; applications should stop here;
        return (false);
      }
    }

    public static void StartThread()
    {
      if (ObjectUpdateThread.IsRunning)
      {
        return;
      }

      new ObjectUpdateThread();
    }

    public static void StopThread()
    {
      if (ObjectUpdateThread.IsRunning)
      {
        ObjectUpdateThread._instance.Stop();
      }
      ObjectUpdateThread._instance = null;
    }
    public static void KickThread()
    {
      if (!ObjectUpdateThread.IsRunning)
      {
        ObjectUpdateThread.StartThread();
        return;
      }

      ObjectUpdateThread._instance.Kick();
    }

    #region Background Receiver Thread
    private Queue<PWClassObject> _objects = new Queue<PWClassObject>();
    /// <summary>
    /// Due time per object, overwritten on every notification, so the object waits until 500 ms
    /// pass with no further update: notifications at 0 ms and 300 ms give a due time of 800 ms.
    /// </summary>
    private Dictionary<PWClassObject, DateTime> _objectdates = new Dictionary<PWClassObject, DateTime>();

    internal ObjectUpdateThread() : base()
    {
      _instance = this;
      this.Start();
    }
    #endregion

    #region Object Update Handlers
    internal void ObjectUpdateHandler(PWClassObject obj)
    {
      lock (this._objects)
      {
        // Trims the queue to 2000 entries before adding by dropping the oldest, whose IsUpdated
        // flag is cleared because they will not be dispatched.
        while (this._objects.Count > 2000)
        {
          PWClassObject overflow = this._objects.Dequeue();
          overflow.IsUpdated = false;
        }

        // An object already queued is not added twice; only its due time moves.
        if (!this._objects.Contains(obj))
        {
          this._objects.Enqueue(obj);
        }
        this._objectdates[obj] = DateTime.Now.AddMilliseconds(500.0);
      }
    }
    #endregion

    #region Static API Methods

    /// <summary>
    /// Notifications that arrive while the thread is not running are dropped.
    /// </summary>
    internal static void AddUpdateObject(PWClassObject obj)
    {
      if (!ObjectUpdateThread.IsRunning)
      {
        return;
      }

      ObjectUpdateThread._instance.ObjectUpdateHandler(obj);
    }
    #endregion
    protected override void _Thread()
    {
      // We have been asked to sleep for a while, and take it kind of easy;
      _thread.Priority = System.Threading.ThreadPriority.Lowest;
      PWCore.dbgWrite("Starting ObjectUpdateThread");
      try
      {
        try
        {
          PWClassObject.SetUpdatehandler(typeof(PWClassObject), new PWClassObject.ObjectUpdateHandler(ObjectUpdateHandler));

          while (!this._stopThread)
          {
            try
            {
              while (this._objects.Count > 0)
              {
                PWClassObject obj;
                DateTime due;
                lock (this._objects)
                {
                  obj = this._objects.Dequeue();
                  if (obj == null)
                  {
                    continue;
                  }

                  // An object not yet due goes back to the tail, and the loop pauses 10 ms before
                  // looking at the next one.
                  due = this._objectdates[obj];
                  if (due > DateTime.Now)
                  {
                    this._objects.Enqueue(obj);
                    System.Threading.Thread.Sleep(10);
                    continue;
                  }
                }
                // Handler exceptions are swallowed, so one failing object neither stops the loop
                // nor keeps its IsUpdated flag set.
                try
                {
                  if (obj is PWModule)
                  {
                    PWCore.OnModuleUpdate(obj as PWModule);
                  }
                  else if (obj is PWAppliance)
                  {
                    PWCore.OnApplianceUpdate(obj as PWAppliance);
                  }
                  else if (obj is PWGroup)
                  {
                    PWCore.OnGroupUpdate(obj as PWGroup);
                  }
                  else if (obj is PWRoom)
                  {
                    PWCore.OnRoomUpdate(obj as PWRoom);
                  }
                  else if (obj is PWTrigger)
                  {
                    PWCore.OnSwitchItemUpdate(obj as PWTrigger);
                  }
                  else if (obj is PWNetwork)
                  {
                    PWCore.OnNetworkUpdate(obj as PWNetwork);
                  }
                  else if (obj is PWGateway)
                  {
                    PWCore.OnGatewayUpdate(obj as PWGateway);
                  }
                  else if (obj is PWSchedule)
                  {
                    PWCore.OnScheduleUpdate(obj as PWSchedule);
                  }
                }
                catch
                {
                }
                obj.IsUpdated = false;
                this.Wait(10);
              }
              this.Wait(100);
            }
            catch (Exception)
            {
              // An exception ends the thread only when a stop was requested; otherwise the outer
              // loop starts over.
              if (this._stopThread)
              {
                return;
              }
            }
          }
        }
        catch (Exception e)
        {
          if (!this._stopThread)
          {
            PWCore.dbgWrite("Core: ObjectUpdateThread {0} - {1}", e.Message, e.StackTrace);
          }
        }
      }
      finally
      {
        PWCore.dbgWrite("Ending ObjectUpdateThread");
        // Runs however the loop ends, so the handler is removed and IsRunning reports false
        // afterwards.
        PWClassObject.UnsetUpdatehandler(typeof(PWClassObject), new PWClassObject.ObjectUpdateHandler(ObjectUpdateHandler));
        ObjectUpdateThread._instance = null;
        PWClassObject.FlushStorageCache("ObjectUpdateThread.Finish()");
      }
    }
  }
}
