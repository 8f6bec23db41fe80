// Stand-in for the data-acquisition ActiveX engine (DAQPILOTAXLib.DAQPilotClass), a device driver that can't be had
// here. It keeps settings and channels, and while a task runs a background thread makes one scan every few ms
// from the channel numbers and the scan count; on Windows the engine's own interop assembly takes its place.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace DAQPILOTAXLib
{
	public delegate void DataEventHandler(int NumberOfChannel, ref object ChNumList, ref object Data);
	public delegate void ErrorEventHandler(int ErrorCode, string ErrorString);

	public class DAQPilotClass : PersistLibrary.UnsafeNativeMethods.IPersistStreamInit
	{
		private const int STATUS_RUNNING = 1, STATUS_STOPPED = 2, ERR_NOT_SET = -1, ERR_NO_TASK = -2;

		private Dictionary<string, object>	m_Properties;
		private List<short>					m_Channels;
		private Dictionary<string, object>	m_ChannelProperties;
		private bool						m_bTask		= false;
		private volatile bool				m_bStop		= true;
		private int							m_nStatus	= 0;
		private long						m_nScan		= 0;
		private object						m_vWritten	= null;

		public event DataEventHandler	DataArrival;
		public event DataEventHandler	UpdateData;
		public event Action				TimerInterrupt;
		public event ErrorEventHandler	Error;
		public event Action				SendComplete;

		public DAQPilotClass() { InitNew(); }

		public bool MultiThread { get; set; }
		public bool UnsignedToSigned { get; set; }
		public bool ShowErrorMessage { get; set; }
		public int Status { get { return m_nStatus; } }
		public object EnabledChNumList { get { lock(this) return m_Channels.ToArray(); } }

		private int Fail(int nCode, string strText)
		{
			if(Error != null) Error(nCode, strText);
			return nCode;
		}

		//----- settings -----
		public void ShowPropertyPage() {}

		public int SetDProperty(string PropertyName, object vValue)
		{
			m_Properties[PropertyName] = vValue;
			return 0;
		}

		public object GetDProperty(string PropertyName)
		{
			object vValue;
			if(m_Properties.TryGetValue(PropertyName, out vValue)) return vValue;
			Fail(ERR_NOT_SET, "Property not set: " + PropertyName);
			return null;
		}

		public int EnableSingleChannel(int ChannelNum)
		{
			lock(this)
				if(!m_Channels.Contains((short)ChannelNum)) m_Channels.Add((short)ChannelNum);
			return 0;
		}

		public int SetChannelProperty(int ChannelNum, string ChannelProperty, object Value)
		{
			if(!m_Channels.Contains((short)ChannelNum)) return Fail(ERR_NOT_SET, "Channel not enabled: " + ChannelNum);
			m_ChannelProperties[ChannelNum + ":" + ChannelProperty] = Value;
			return 0;
		}

		public object GetChannelProperty(int ChannelNum, string ChannelProperty)
		{
			object vValue;
			if(m_Channels.Contains((short)ChannelNum) && m_ChannelProperties.TryGetValue(ChannelNum + ":" + ChannelProperty, out vValue)) return vValue;
			Fail(ERR_NOT_SET, "Channel property not set: " + ChannelNum + " " + ChannelProperty);
			return null;
		}

		//----- task -----
		public bool ShowInstantTestPanel(bool IsModalDialog, string Caption) { return m_bTask; }

		public bool CreateTask(int nSubTaskID, int eDeviceID, int nDaskIndex)
		{
			lock(this) { m_bTask = true; m_nStatus = STATUS_STOPPED; }
			return true;
		}

		public bool LoadTask(string lpszTaskName)
		{
			if(string.IsNullOrEmpty(lpszTaskName))
			{
				Fail(ERR_NO_TASK, "No task name");
				return false;
			}
			return CreateTask(0, 0, 0);
		}

		public void EndTask()
		{
			m_bStop = true;
			lock(this) { m_bTask = false; m_nStatus = 0; }
		}

		public int Config() { return m_bTask ? 0 : Fail(ERR_NO_TASK, "No task"); }

		public int Start()
		{
			if(!m_bTask) return Fail(ERR_NO_TASK, "No task");
			if(!m_bStop) return 0;
			m_bStop		= false;
			m_nStatus	= STATUS_RUNNING;
			new Thread(Run) { IsBackground = true }.Start();
			return 0;
		}

		public int Stop()
		{
			m_bStop = true;
			return 0;
		}

		public object Read()
		{
			if(!m_bTask)
			{
				Fail(ERR_NO_TASK, "No task");
				return null;
			}
			return Scan((short[])EnabledChNumList, m_nScan);
		}

		public int Write(object vData)
		{
			if(!m_bTask) return Fail(ERR_NO_TASK, "No task");
			m_vWritten = vData;
			if(SendComplete != null) SendComplete();
			return 0;
		}

		private double[] Scan(short[] chList, long nScan)
		{
			double[] data	= new double[chList.Length];
			for(int i = 0; i < chList.Length; i++) data[i] = chList[i] * 1000 + nScan;
			return data;
		}

		private void Run()
		{
			while(!m_bStop)
			{
				Thread.Sleep(5);
				short[] channels = (short[])EnabledChNumList;
				object chList = channels, data = Scan(channels, Interlocked.Increment(ref m_nScan));
				// Like a COM event sink's failure, a handler's exception does not stop the engine.
				try
				{
					if(DataArrival != null) DataArrival(channels.Length, ref chList, ref data);
					if(UpdateData != null) UpdateData(channels.Length, ref chList, ref data);
					if(TimerInterrupt != null) TimerInterrupt();
				}
				catch {}
			}
			lock(this) if(m_bTask) m_nStatus = STATUS_STOPPED;
		}

		//----- IPersistStreamInit: named values, enabled channels and channel values -----
		public void GetClassID(out Guid pClassID) { pClassID = GetType().GUID; }
		public int IsDirty() { return 0; }
		public void GetSizeMax(out long pcbSize) { pcbSize = -1; }

		public void InitNew()
		{
			m_Properties		= new Dictionary<string, object>();
			m_Channels			= new List<short>();
			m_ChannelProperties	= new Dictionary<string, object>();
		}

		public void Load(IStream pstm)
		{
			STATSTG stat;
			pstm.Stat(out stat, 1);
			byte[] data = new byte[stat.cbSize];
			pstm.Read(data, data.Length, IntPtr.Zero);
			InitNew();
			if(data.Length == 0) return;
			// The formatter stops where Save's data ends; bytes past it are ignored.
			object[] settings	= (object[])new BinaryFormatter().Deserialize(new MemoryStream(data));
			m_Properties		= (Dictionary<string, object>)settings[0];
			m_Channels			= (List<short>)settings[1];
			m_ChannelProperties	= (Dictionary<string, object>)settings[2];
		}

		public void Save(IStream pstm, bool fClearDirty)
		{
			MemoryStream stream = new MemoryStream();
			new BinaryFormatter().Serialize(stream, new object[] { m_Properties, m_Channels, m_ChannelProperties });
			pstm.Write(stream.ToArray(), (int)stream.Length, IntPtr.Zero);
		}
	}
}
