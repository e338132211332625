/*
 * Wraps a SerialPort, set to 8 data bits, no parity and one stop bit, as a packet bus component.
 * Outgoing packets go either straight to the port through SendBlocking or through a Dispatcher
 * that queues and paces them, and each write raises PacketSent. Incoming bytes arrive through the
 * port's DataReceived event and are fed to a PacketParser; each complete packet raises
 * PacketReceived. Open and Close start and stop the port and the dispatcher together.
 */
using System;
using System.IO.Ports;
using System.ComponentModel;
using System.Drawing;
namespace Elnolor.Sytera
{
	[ToolboxBitmap(typeof(SerialBus), "images.SerialBus.bmp")]
	public class SerialBus : Component, IBusInterface
	{
		#region Public Constants (1) 

		public const int DEFAULT_DELAY = 50;

		#endregion Public Constants 

		#region Constructors (3) 

		/// <summary>
		/// Defaults to port COM1 at 38400 baud through the constructor chain.
		/// </summary>
		public SerialBus() : this("COM1")
		{
			InitializeComponent();
		}

		public SerialBus(System.ComponentModel.IContainer container) : this("COM1")
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
		}

		public SerialBus(string portName) : this(portName, 38400)
		{
		}

		#endregion Constructors 

		#region Public Methods (7) 

		public void Close()
		{
			if (IsOpen) {
				// Stopping the dispatcher first lets its worker finish any write before the port
				// closes; queued packets that were not sent are dropped.
				m_Dispatcher.Stop();
				m_SerialPort.Close();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				Close();
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		public bool IsOpen
		{
			get { return m_SerialPort.IsOpen; }
		}

		public void Open()
		{
			if (!IsOpen) {
				m_SerialPort.Open();
				// The worker starts only after the port is open.
				m_Dispatcher.Start();
			}
		}

		public void Send(Packet packet)
		{
			// Queues a copy and returns at once; the write happens later on the dispatcher thread.
			m_Dispatcher.Dispatch(packet);
		}

		public void SendBlocking(Packet packet)
		{
			lock (m_SerialPort) {
				m_SerialPort.Write(packet.Pack(), 0, packet.Size);
				m_SerialPort.BaseStream.Flush();
			}

			if (PacketSent != null)
				PacketSent(this, new BusPacketIoEventArgs(packet));
		}

		#endregion Public Methods 

		private void SerialDataReceivedHandler(object source, SerialDataReceivedEventArgs args)
		{
			// Reads the bytes that are waiting, capped at the 512-byte buffer; the returned count
			// may be smaller.
			int size = m_SerialPort.Read(m_InBuffer, 0, Math.Min(m_SerialPort.BytesToRead, m_InBuffer.Length));

			m_Parser.Feed(m_InBuffer, size);
			Packet packet = m_Parser.Next();

			// One read may complete several packets, so Next is called until it returns null.
			while (packet != null) {
				if (PacketReceived != null)
					PacketReceived(this, new BusPacketIoEventArgs(packet));

				packet = m_Parser.Next();
			}
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		#region Events (2) 

		public event BusPacketIoEventHandler PacketReceived;
		public event BusPacketIoEventHandler PacketSent;

		#endregion Events 

		#region Properties (3) 

		/// <summary>
		/// Milliseconds the dispatcher sleeps after each queued packet; the field is volatile
		/// because that worker thread reads it.
		/// </summary>
		public int Delay
		{
			get { return m_Delay; }
			set { m_Delay = value; }
		}

		public string PortName
		{
			get { return m_SerialPort.PortName; }
			set { m_SerialPort.PortName = value; }
		}

		public int BaudRate
		{
			get { return m_SerialPort.BaudRate; }
			set { m_SerialPort.BaudRate = value; }
		}

		#endregion Properties 

		#region Private Fields (7) 

		private SerialPort m_SerialPort;
		private byte[] m_InBuffer = new byte[512];
		private Dispatcher m_Dispatcher;
		private volatile int m_Delay = DEFAULT_DELAY;
		private PacketParser m_Parser;
		private System.ComponentModel.IContainer components;

		#endregion Private Fields 

		public SerialBus(string portName, int baudRate)
		{
			m_SerialPort = new SerialPort(portName, baudRate);

			m_SerialPort.Parity = System.IO.Ports.Parity.None;
			m_SerialPort.StopBits = StopBits.One;
			m_SerialPort.DataBits = 8;

			m_SerialPort.DtrEnable = false;
			m_SerialPort.RtsEnable = true;
			
			m_SerialPort.DataReceived += this.SerialDataReceivedHandler;
			// Raise DataReceived as soon as any single byte arrives.
			m_SerialPort.ReceivedBytesThreshold = 1;
			
			m_Dispatcher = new Dispatcher(this);

			m_Parser = new PacketParser();
		}
	}

	public class BusPacketIoEventArgs : EventArgs
	{
		#region Constructors (1) 

		public BusPacketIoEventArgs(Packet packet)
		{
			if (packet == null)
				throw new NullReferenceException();
			m_Packet = packet;
		}

		#endregion Constructors 

		#region Properties (1) 

		public Packet Packet
		{
			get { return m_Packet; }
		}

		#endregion Properties 

		#region Private Fields (1) 

		private Packet m_Packet;

		#endregion Private Fields 
	}
}
