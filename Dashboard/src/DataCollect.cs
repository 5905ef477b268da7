/*
 * Base for data sources that pass received frames to subscribers on a background thread.
 * Subclasses call AddData from whichever thread produces data. Each call puts an item on a locked
 * queue and signals an auto-reset event to wake the worker, which takes one item per loop and
 * raises OnDataReceived. Initialise starts the worker, so it must run before anything is
 * delivered. Shutdown sets the quit flag, signals the event and waits for the worker to finish.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Dashboard
{
    public abstract class DataCollect
    {
        public delegate void OnDataReceivedDelegate(byte[] data, float frequency, int errorCount, DateTime receivedTime);
        public event OnDataReceivedDelegate OnDataReceived;

        /// <summary>
        /// The device and file overloads both end here by default; an override that does not reach
        /// this method leaves no worker thread running.
        /// </summary>
        public virtual bool Initialise()
        {
            worker = new Thread(new ThreadStart(this.DoWork));
            worker.Start();

            return true;
        }
        public virtual bool Initialise(AudioDevice inputDevice, AudioDevice outputDevice)
        {
            return Initialise();
        }
        public virtual bool Initialise(string fileName)
        {
            return Initialise();
        }   
        public virtual bool Shutdown()
        {
            quit = true;
            workToDo.Set();

            // Join returns false if the worker has not exited within 2000 ms; if no worker was
            // ever started, shutdown counts as done.
            return worker == null || worker.Join(2000);
        }

        class WorkItem {
            public byte[] Data;
            public float Frequency;
            public int ErrorCount;
            public DateTime ReceivedTime;

            public WorkItem(byte[] data, float frequency, int errorCount, DateTime receivedTime) {
                this.Data = data;
                this.Frequency = frequency;
                this.ErrorCount = errorCount;
                this.ReceivedTime = receivedTime;
            }
        }
        protected void AddData(byte[] data, float frequency, int errorCount, DateTime receivedTime)
        {
            lock (workQueue)
            {
                workQueue.Enqueue(new WorkItem(data, frequency, errorCount, receivedTime));
                // The event is signalled after the enqueue, so a worker woken by it finds the item
                // already queued.
                workToDo.Set();
            }
        }

        protected void AddData(byte[] data, float frequency, int errorCount)
        {
            lock (workQueue)
            {
                // This overload stamps the item with the local time at enqueue.
                workQueue.Enqueue(new WorkItem(data, frequency, errorCount, DateTime.Now));
                workToDo.Set();
            }
        }

        private Queue<WorkItem> workQueue = new Queue<WorkItem>();
        private Thread worker;
        EventWaitHandle workToDo = new EventWaitHandle(false, EventResetMode.AutoReset);
        bool quit = false;

        private void DoWork()
        {
            WorkItem workItem = null;
            while (!quit)
            {
                lock (workQueue)
                {
                    if (workQueue.Count > 0)
                    {
                        workItem = workQueue.Dequeue();
                    }
                    else
                    {
                        workItem = null;
                    }
                }

                // If the queue is empty or no handler is attached, the loop waits for AddData or
                // Shutdown to signal, or for five seconds, and then checks quit again.
                if (workItem != null && OnDataReceived != null)
                {
                    OnDataReceived(workItem.Data, workItem.Frequency, workItem.ErrorCount, workItem.ReceivedTime);
                }
                else
                {
                    workToDo.WaitOne(5000);
                }
            }
        }
    }
}
