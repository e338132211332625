/*
 * Sends queued packets one at a time on a background thread and pauses the bus's Delay
 * milliseconds after each one. Dispatch enqueues a copy and signals an event. The worker wakes,
 * resets the event and drains the queue, writing each packet through SendBlocking. Start must run
 * before queued packets are sent, and Stop ends the thread and drops whatever is still queued.
 */
using System;
using System.Collections;
using System.Threading;

namespace Elnolor.Sytera
{
	public class Dispatcher
	{
		#region Public Constants (1) 

      /// <summary>
      /// Initial capacity only; the queue grows past it.
      /// </summary>
      public const int QUEUE_SIZE = 500;

		#endregion Public Constants 

		#region Constructors (1) 

		public Dispatcher(SerialBus serialBus)
		{
			m_Bus = serialBus;
			m_DispatchQueue = new Queue(QUEUE_SIZE);

			m_EventPacketQueued = new ManualResetEvent(false);
		}

		#endregion Constructors 

		#region Public Methods (4) 

		private void DispatchingHandler()
		{
			for (; !m_Terminated; ) {
				Packet packet;
				WaitHandle[] waitHandles = {m_EventPacketQueued};

				if (WaitHandle.WaitAll(waitHandles, 100, true)) {
					// The reset comes before draining, so a packet queued mid-drain is either sent
					// in this pass or sets the event again.
					m_EventPacketQueued.Reset();

					while (!m_Terminated) {
						lock (m_DispatchQueue) {
							if (m_DispatchQueue.Count <= 0) {
								break;
							}

							lock (m_Bus) {
								packet = (Packet)m_DispatchQueue.Dequeue();
								m_Bus.SendBlocking(packet);
							}
						}

						Thread.Sleep(m_Bus.Delay);
					}
				}
			}
		}
		public void Dispatch(Packet packet)
		{
			lock (m_DispatchQueue)
				m_DispatchQueue.Enqueue(packet.Clone());

			m_EventPacketQueued.Set();
		}

		public void Start()
		{
			if (m_WorkerThread == null) {
				m_Terminated = false;
				m_EventPacketQueued.Reset();

				m_WorkerThread = new Thread(new ThreadStart(DispatchingHandler));
				m_WorkerThread.Start();
			}
		}

		public void Stop()
		{
			if (m_WorkerThread != null) {
				m_Terminated = true;
				m_WorkerThread.Join();
				// Queued packets that were not yet sent are discarded.
				m_DispatchQueue.Clear();

				m_WorkerThread = null;
			}
		}

		#endregion Public Methods 

		#region Private Fields (4) 

		private IBusInterface m_Bus;
		private Queue m_DispatchQueue;
		private Thread m_WorkerThread;
		private volatile bool m_Terminated = false;
		private ManualResetEvent m_EventPacketQueued;

		#endregion Private Fields 
	}
}
