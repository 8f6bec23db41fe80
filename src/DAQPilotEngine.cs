/*
 * Wraps a COM data-acquisition engine (DAQPILOTAXLib.DAQPilotClass) as a Windows Forms component:
 * each instance creates its own engine, starts it empty through IPersistStreamInit.InitNew, hooks
 * its five events and pushes three cached flags into it. The engine's saved state moves between
 * the engine, an IStream on a global memory block and the byte buffer of DAQPilotWizardProperty,
 * which the designer persists through DAQPilotWizardConverter and edits through
 * DAQPilotWizardEditor. Engine events are re-raised either directly on the engine's calling thread
 * or marshalled with Invoke to the thread that built the component. After disposal the engine
 * reference is null, and the forwarding methods return a fixed fallback instead of calling it.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace  fenvevia.daqpilot.engine.v1
{
	using System.Windows.Forms;	

	[DefaultProperty("MultiThread"),
	 DefaultEvent("DataArrival"),
	 ToolboxBitmap(typeof(DAQPilotEngine), "Resources.DAQPilot.ico")]
	public partial class DAQPilotEngine : Component, ISupportInitialize, IDisposable, ICloneable
	{
		/// <summary>
		/// 設計工具所需的設計工具變數。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		//*************************************** Instance Variable ***************************************
		private bool				 m_hasDisposed				= false;
		/// <summary>
		/// Global block under the internal stream; it is zero after UnInitialize, which makes
		/// ResetDAQPilotWizard do nothing.
		/// </summary>
		private IntPtr				 m_hGlobalMem				= IntPtr.Zero;
		/// <summary>
		/// Holds the engine's saved state; it is shared by the wizard setter, Clone and
		/// ShouldSerializeDAQPilotWizard, and each of them rewinds it before use.
		/// </summary>
		private IStream				 m_pInternalPropertiesStream= null;
		/// <summary>
		/// Byte copy of the engine state that the designer serializes; the setter replaces it by
		/// reference.
		/// </summary>
		private DAQPilotWizardProperty   m_vDAQWizard				= null;
	    /// <summary>
	    /// Null only after UnInitialize; each public member tests it before calling the engine.
	    /// </summary>
	    private DAQPILOTAXLib.DAQPilotClass   m_axDAQPilotEngine			= null;
		/// <summary>
		/// These three flags are cached here so they survive without the engine and can be pushed
		/// to it again by SetActiveXProperties and copied by Clone.
		/// </summary>
		private	bool				 m_bUnsignedToSigned		= false;
		private	bool				 m_bMultiThread				= false;	
		private	bool				 m_bShowErrorMessage		= false;
		/// <summary>
		/// Invoke targets the thread that owns this hidden control; null after UnInitialize, which
		/// sends events straight to subscribers.
		/// </summary>
		private	System.Windows.Forms.Control m_HostControl      = null;
		/// <summary>
		/// True while the five engine handlers are attached; it keeps hooking and unhooking paired.
		/// </summary>
		private	bool				 m_bIsHookAxEvent			= false;
		//*************************************** Instance Variable ***************************************
		protected override void Dispose( bool disposing )
		{
			// The guard makes a second Dispose skip UnInitialize and the container, but
			// base.Dispose still runs on every call.
			if(m_hasDisposed == false)
			{
				// Runs on both paths, including from the finalizer, so the engine task is ended
				// and the host control disposed there too.
				UnInitialize();                

				if( disposing )
				if(components != null)
				{
					components.Dispose();
				}
			}

			m_hasDisposed = true;
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		
		//*************************************** Define Class Delegate ***************************************
		public delegate void DataArrivalEventHandler(object sender, DAQPilotDataEventArgs e);
		public event DataArrivalEventHandler DataArrival;

		public delegate void UpdateDataEventHandler(object sender, DAQPilotDataEventArgs e);
		public event UpdateDataEventHandler UpdateData;

		public event EventHandler TimerInterrupt;

		public delegate void DAQPilotErrorEventHandler(object sender, DAQPilotErrorEventArgs e);
		public event DAQPilotErrorEventHandler DAQPilotError;
	 
		public event EventHandler SendComplete;

		private delegate void MyInvoke();
		//*************************************** Define Class Delegate ***************************************
		public DAQPilotEngine()
		{
			InitializeComponent();
			Initialize();
		}

        /// <summary>
        /// The container must not be null; Add runs before the engine exists, so siting does not
        /// touch it.
        /// </summary>
        public DAQPilotEngine(System.ComponentModel.IContainer container)
        {
			container.Add(this);
			InitializeComponent();
			Initialize();		  
        }

		~DAQPilotEngine()
		{
			// Runs Dispose(false) from the finalizer, so the container and the base component are left
			// alone. m_hasDisposed stops a second UnInitialize when Dispose already ran.
			Dispose(false);		
		}
		//**********************************  Interface Implement ***************************************
		void IDisposable.Dispose()
		{
			// Calls made through IDisposable land here; suppressing finalization keeps the
			// finalizer from calling Dispose(false) later.
			Dispose(true);
			GC.SuppressFinalize(this);   
		}
		//----- ISupportInitialize -----
		void ISupportInitialize.BeginInit(){}
		/// <summary>
		/// Designer code sets properties between BeginInit and EndInit; hooking is skipped when
		/// already done, so this only re-applies the three flags to the engine.
		/// </summary>
		void ISupportInitialize.EndInit()
		{
			EnableFireEvent();
			SetActiveXProperties();	
		}
		

		//**********************************  Interface Implement ***************************************
		//*************************************     Public Method     ******** ***************************
		object ICloneable.Clone()
		{
			DAQPilotEngine clone = new DAQPilotEngine();
			// The copy is a new engine with this one's settings and saved wizard state, in a wizard of its own.
			clone.MultiThread		= m_bMultiThread;
			clone.UnsignedToSigned	= m_bUnsignedToSigned;
			clone.ShowErrorMessage	= m_bShowErrorMessage;
			// Reads this engine's stream into the copy's buffer and rewinds this stream; the
			// assignment below must come after it, because the setter writes that buffer into the
			// copy's stream and loads its engine.
			clone.m_vDAQWizard.SerializeStream(ref m_pInternalPropertiesStream);
			clone.DAQPilotWizard	= clone.m_vDAQWizard;
			return clone;
		}
		//*************************************     Public Method     *************************************
		//*************************************     DAQPilot Properties     *************************************
		private void Initialize()
		{	
			m_pInternalPropertiesStream = null;
			// A zero-size movable global block backs the stream, and the stream does not free the
			// block on release (false). The block is freed explicitly in ResetDAQPilotWizard and UnInitialize.
			m_hGlobalMem = PersistLibrary.ComStream.GlobalAlloc(PersistLibrary.ComStream.GMEM_MOVEABLE, 0);
			PersistLibrary.ComStream.CreateStreamOnHGlobal(m_hGlobalMem, false, out m_pInternalPropertiesStream);

			m_vDAQWizard				= new DAQPilotWizardProperty();
			m_axDAQPilotEngine			= null;
			m_axDAQPilotEngine			= new DAQPILOTAXLib.DAQPilotClass();
			PersistLibrary.UnsafeNativeMethods.IPersistStreamInit persistStreamInit;
			persistStreamInit = (PersistLibrary.UnsafeNativeMethods.IPersistStreamInit)m_axDAQPilotEngine;
			// InitNew gives the engine a fresh default state before any flag is set on it or any
			// Load is done.
			persistStreamInit.InitNew();
			EnableFireEvent();
			SetActiveXProperties();
			// Events are marshalled to this control's thread, the thread that constructs the component;
			// reading Handle creates its window here.
			m_HostControl				= new System.Windows.Forms.Control();
			IntPtr hHostWnd				= m_HostControl.Handle;

			if( DesignMode == true )
			{
				System.Type objType			= typeof(DAQPilotEngine);
				object[]	objAttributes	= objType.GetCustomAttributes(typeof(ToolboxBitmapAttribute), false);
				foreach(object objAttrib in objAttributes)
				{
					ToolboxBitmapAttribute toolboxBitmap = objAttrib as ToolboxBitmapAttribute;						
				}
			}
		}

		private void UnInitialize()
		{
			// A null engine means UnInitialize already ran, so later calls from Dispose or the
			// finalizer return at once.
			if(m_axDAQPilotEngine == null) return;
			// Ends the task before unhooking, so events fired while it stops still reach the
			// handlers.
			InvokeEndTask();
			if(m_bIsHookAxEvent == true)
			{
				m_axDAQPilotEngine.DataArrival		-= axDAQPilot_DataArrival;
				m_axDAQPilotEngine.UpdateData		-= axDAQPilot_UpdateData;
				m_axDAQPilotEngine.TimerInterrupt	-= axDAQPilot_TimerInterrupt;
				m_axDAQPilotEngine.Error			-= axDAQPilot_Error;
				m_axDAQPilotEngine.SendComplete		-= axDAQPilot_SendComplete;
				m_bIsHookAxEvent = false;
			}
			// Without the engine every public call gives -8, false or null.
			m_axDAQPilotEngine	= null;
			// The block is freed and zeroed together, and ResetDAQPilotWizard tests this zero.
			PersistLibrary.ComStream.GlobalFree(m_hGlobalMem);
			m_hGlobalMem		= IntPtr.Zero;
			m_HostControl.Dispose();
			m_HostControl		= null;
		}

		private void EnableFireEvent()
		{
			// The engine's events are hooked once, however often this is called.
			if(m_bIsHookAxEvent == true || m_axDAQPilotEngine == null) return;
			m_axDAQPilotEngine.DataArrival		+= axDAQPilot_DataArrival;
			m_axDAQPilotEngine.UpdateData		+= axDAQPilot_UpdateData;
			m_axDAQPilotEngine.TimerInterrupt	+= axDAQPilot_TimerInterrupt;
			m_axDAQPilotEngine.Error			+= axDAQPilot_Error;
			m_axDAQPilotEngine.SendComplete		+= axDAQPilot_SendComplete;
			m_bIsHookAxEvent = true;
		}

		/// <summary>
		/// Only pushes cached values; it is run again from EndInit to apply values set during
		/// designer initialization.
		/// </summary>
		private void SetActiveXProperties()
		{
			if(m_axDAQPilotEngine != null)
			{
				m_axDAQPilotEngine.MultiThread		= m_bMultiThread;
				m_axDAQPilotEngine.UnsignedToSigned = m_bUnsignedToSigned;
				m_axDAQPilotEngine.ShowErrorMessage = m_bShowErrorMessage;
			}
		}

		/// <summary>
		/// The editor and converter below handle this property in the designer; the getter returns
		/// the stored instance, not a copy.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Category("DAQPilot")]
		[Description("DAQPilot wizard will help to establish the properties.")]
		[EditorAttribute(typeof(DAQPilotWizardEditor), typeof(UITypeEditor))]
		[TypeConverter(typeof(DAQPilotWizardConverter))]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public DAQPilotWizardProperty DAQPilotWizard
		{
			get 
			{
				return m_vDAQWizard;
			}
			set
			{                
				if( value == null )
				{
					m_axDAQPilotEngine.ShowPropertyPage();
					// Passing null is the signal to open the engine's own property page; the
					// engine state is then saved over the start of the internal stream (a Load leaves
					// its position at the end) and copied into the wizard's byte buffer, so the
					// designer can serialize it.
					PersistLibrary.UnsafeNativeMethods.IPersistStreamInit persistStreamInit = (PersistLibrary.UnsafeNativeMethods.IPersistStreamInit)m_axDAQPilotEngine;
					m_pInternalPropertiesStream.Seek(0, 0, IntPtr.Zero);
					persistStreamInit.Save(m_pInternalPropertiesStream, false);
					m_vDAQWizard.SerializeStream(ref m_pInternalPropertiesStream);
				}
				else
				{
					// DeSerializeStream writes the buffer from offset 0 and rewinds, so Load reads
					// the new state from the start; a 120-byte buffer gives a 120-byte Load.
					m_vDAQWizard = value;
					m_vDAQWizard.DeSerializeStream(ref m_pInternalPropertiesStream);
					PersistLibrary.UnsafeNativeMethods.IPersistStreamInit  persistStreamInit= (PersistLibrary.UnsafeNativeMethods.IPersistStreamInit)m_axDAQPilotEngine;
					persistStreamInit.Load(m_pInternalPropertiesStream);
				}
			}
		}
		
		/// <summary>
		/// Empties the saved state: the old block is freed, a zero-size stream replaces it and the
		/// engine loads from that empty stream. After UnInitialize the block is zero and nothing
		/// happens.
		/// </summary>
		internal void ResetDAQPilotWizard()
		{
			if(m_hGlobalMem != IntPtr.Zero )
			{
				PersistLibrary.ComStream.GlobalFree(m_hGlobalMem);
				m_hGlobalMem = PersistLibrary.ComStream.GlobalAlloc(PersistLibrary.ComStream.GMEM_MOVEABLE, 0);
				PersistLibrary.ComStream.CreateStreamOnHGlobal(m_hGlobalMem, false, out m_pInternalPropertiesStream);
				PersistLibrary.UnsafeNativeMethods.IPersistStreamInit persistStreamInit;
				persistStreamInit = (PersistLibrary.UnsafeNativeMethods.IPersistStreamInit)m_axDAQPilotEngine;
				persistStreamInit.Load(m_pInternalPropertiesStream);
			}
		}

		/// <summary>
		/// The designer writes DAQPilotWizard only when this returns true; a fresh stream or one
		/// emptied by ResetDAQPilotWizard has cbSize 0 and is skipped.
		/// </summary>
		internal bool ShouldSerializeDAQPilotWizard()
		{
			System.Runtime.InteropServices.ComTypes.STATSTG myStat;
			m_pInternalPropertiesStream.Stat(out myStat, 1);
			int streamSize = (int)myStat.cbSize;
			if(streamSize == 0) return false;
			return true;
		}

		/// <summary>
		/// The engine's channel list must arrive as a short array or the cast throws; the data
		/// object is passed along by reference, with no copy.
		/// </summary>
		private void axDAQPilot_DataArrival(int NumberOfChannel, ref object ChNumList, ref object Data)
		{
			if(DataArrival != null)
			{
				DAQPilotDataEventArgs dataArgs = new DAQPilotDataEventArgs(NumberOfChannel, (short[])ChNumList,ref Data);
				// MultiThread or a missing host control raise the event on the engine's calling
				// thread; otherwise it runs on the host control's thread.
				if( m_bMultiThread == true ||  m_HostControl == null )
				{
                    DataArrival(this, dataArgs);
				}
				else
				{
					// Invoke waits until the host thread runs the handlers; when already on that
					// thread they are called directly.
					if( m_HostControl.InvokeRequired == true )
					m_HostControl.Invoke(DataArrival, new object[] {this, dataArgs});
					else
						DataArrival(this, dataArgs);
				}
			}
		}

		/// <summary>
		/// Same dispatch as DataArrival, for the engine's UpdateData notification.
		/// </summary>
		private void axDAQPilot_UpdateData(int NumberOfChannel, ref object ChNumList, ref object Data)
		{
			if(UpdateData != null)
			{
				DAQPilotDataEventArgs dataArgs = new DAQPilotDataEventArgs(NumberOfChannel, (short[])ChNumList, ref Data);

				if( m_bMultiThread == true ||  m_HostControl == null )
				{
					UpdateData(this, dataArgs);
				}
				else
				{
					if( m_HostControl.InvokeRequired == true )
						m_HostControl.Invoke( UpdateData, new object[] {this, dataArgs});
					else
						UpdateData(this, dataArgs);
				}
			}
		}

		/// <summary>
		/// Same dispatch as the data events, with empty arguments.
		/// </summary>
		private void axDAQPilot_TimerInterrupt()
		{
			if(TimerInterrupt != null)
			{            
				if( m_bMultiThread == true ||  m_HostControl == null )
				{
					TimerInterrupt(this, System.EventArgs.Empty);
				}
				else
				{
					if( m_HostControl.InvokeRequired == true )
						m_HostControl.Invoke( TimerInterrupt, new object[] {this, System.EventArgs.Empty});
					else
						TimerInterrupt(this, System.EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Engine errors become DAQPilotError events, dispatched the same way as the data events.
		/// </summary>
		private void axDAQPilot_Error(int ErrorCode, string ErrorString)
		{
			if(DAQPilotError != null)
			{
				DAQPilotErrorEventArgs objArgs= new DAQPilotErrorEventArgs(ErrorCode, ErrorString);
				if( m_bMultiThread == true ||  m_HostControl == null )
				{
					DAQPilotError(this, objArgs);
				}
				else
				{
					if( m_HostControl.InvokeRequired == true )
						m_HostControl.Invoke( DAQPilotError, new object[] {this, objArgs});
					else
						DAQPilotError(this, objArgs);
				}
			}
		}

		/// <summary>
		/// Same dispatch as TimerInterrupt, for the engine's SendComplete notification.
		/// </summary>
		private void axDAQPilot_SendComplete()
		{
			if(SendComplete != null)
			{            
				if( m_bMultiThread == true ||  m_HostControl == null )
				{
					SendComplete(this, System.EventArgs.Empty);
				}
				else
				{
					if( m_HostControl.InvokeRequired)
						m_HostControl.Invoke(SendComplete, new object[] {this, System.EventArgs.Empty});
					else
						SendComplete(this, System.EventArgs.Empty);
				}
			}
		}

		[Category("DAQPilot")]
		[Description("Read only property, Get the enabled channel array.")]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public short[] EnabledChNumList
		{
			get
			{
				if(m_axDAQPilotEngine == null) return null;
				// The as-cast gives null when the engine returns anything other than a short
				// array.
				return m_axDAQPilotEngine.EnabledChNumList as short[];
			}
		}

		[Category("DAQPilot")]
		[Description("Read only property, Get the DAQPilot engine status.")]
		[DefaultValue(0)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public long Status
		{
			get
			{
				// Gives -8 when there is no engine, as the forwarding methods do.
				if(m_axDAQPilotEngine == null) return -8;
				return m_axDAQPilotEngine.Status;
			}
		}

		[Category("DAQPilot")]
		[Description("Change unsigned value to signed value for Visual Basic like IDE.")]
		[DefaultValue(false)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public bool UnsignedToSigned
		{
			get
			{
				return m_bUnsignedToSigned;
			}
			set
			{
				// The cached value is kept even with no engine, so Clone and SetActiveXProperties
				// still see it.
				m_bUnsignedToSigned = value;
				if(m_axDAQPilotEngine != null)				
					m_axDAQPilotEngine.UnsignedToSigned = m_bUnsignedToSigned;
			}
		}

		[Category("DAQPilot")]
		[Description("Use multithread to fire event, it will enchance performance.")]
		[DefaultValue(false)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public bool MultiThread
		{
			get
			{
				return m_bMultiThread;
			}
			set
			{
				// Changes the dispatch in the event handlers at once, since they read the cached
				// field on each event.
				m_bMultiThread = value;
				if(m_axDAQPilotEngine != null)
					m_axDAQPilotEngine.MultiThread = m_bMultiThread;		
			}
		}

		[Category("DAQPilot")]
		[Description("Display error message in message box, only use it in debug period.")]
		[DefaultValue(false)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public bool ShowErrorMessage
		{
			get
			{
				return m_bShowErrorMessage;
			}
			set
			{
				m_bShowErrorMessage = value;
				if(m_axDAQPilotEngine != null)
					m_axDAQPilotEngine.ShowErrorMessage = value;
			}
		}

		//*************************************     DAQPilot Properties     *************************************
		//*************************************     DAQPilot Methods        *************************************
		public void ShowPropertyPage()
		{
			if(m_axDAQPilotEngine == null) return;
			m_axDAQPilotEngine.ShowPropertyPage();
		}

		public long SetDProperty(string PropertyName, object vValue)
		{
			if(m_axDAQPilotEngine == null) return -8;
			return m_axDAQPilotEngine.SetDProperty(PropertyName, vValue);
		}

		/// <summary>
		/// Object-returning calls give a boxed int -8 with no engine, so callers must check the
		/// type before using the result as engine data.
		/// </summary>
		public object GetDProperty(string PropertyName)
		{
			if(m_axDAQPilotEngine == null) return -8;
			return m_axDAQPilotEngine.GetDProperty(PropertyName);
		}

		public long EnableSingleChannel(int ChannelNum)
		{
			if(m_axDAQPilotEngine == null) return -8;
			return m_axDAQPilotEngine.EnableSingleChannel(ChannelNum);
		}

		public long SetChannelProperty(int ChannelNum, string ChannelProperty, object Value)
		{
			if(m_axDAQPilotEngine == null) return -8;
			return m_axDAQPilotEngine.SetChannelProperty(ChannelNum, ChannelProperty, Value);
		}

		public object GetChannelProperty(int ChannelNum, string ChannelProperty)
		{
			if(m_axDAQPilotEngine == null) return -8;
			return m_axDAQPilotEngine.GetChannelProperty(ChannelNum, ChannelProperty);
		}

		public bool ShowInstantTestPanel(bool IsModalDialog, string Caption)
		{
			if(m_axDAQPilotEngine == null) return false;
			return m_axDAQPilotEngine.ShowInstantTestPanel(IsModalDialog, Caption);
		}

		public bool CreateTask(int nSubTaskID, int eDeviceID, int nDaskIndex)
		{
			if(m_axDAQPilotEngine == null) return false;
			return m_axDAQPilotEngine.CreateTask(nSubTaskID, eDeviceID, nDaskIndex);
		}

		public bool LoadTask(string lpszTaskName)
		{
			if(m_axDAQPilotEngine == null) return false;
			return m_axDAQPilotEngine.LoadTask(lpszTaskName);
		}

		/// <summary>
		/// Used on teardown: it pauses 100 ms and ends the task directly, with no Stop polling and
		/// no try/catch, unlike EndTask.
		/// </summary>
		private void InvokeEndTask()
		{
			Thread.Sleep(100);
			if(m_axDAQPilotEngine != null)
				m_axDAQPilotEngine.EndTask();
		}

		public void EndTask()
		{
			if(m_axDAQPilotEngine == null) return;

			// Polls up to 2000 times until Status has the bit of value 2 set. Status 6 has it and
			// breaks at once; Status 1 does not, so Stop is called again, with at least 1 ms
			// between tries.
			int nStopStatus						= 2;
			for(int i=0; i< 2000; i++)
			{
				if(Convert.ToBoolean(nStopStatus & m_axDAQPilotEngine.Status))
					break;
				else
				{
					m_axDAQPilotEngine.Stop();
					// DoEvents lets messages queued for this thread run while waiting, including
					// events marshalled through the host control.
					System.Windows.Forms.Application.DoEvents();
					Thread.Sleep(1);
				}
			}

			// Any exception from the engine's EndTask is swallowed, so EndTask never throws after
			// the polling loop.
			try
			{
				m_axDAQPilotEngine.EndTask();		
			}
			catch{}
		}

		public long Config()
		{
			if(m_axDAQPilotEngine == null) return -8;
			return m_axDAQPilotEngine.Config();		
		}

		/// <summary>
		/// Config, Start and Stop forward to the engine and give -8 without it.
		/// </summary>
		public long Start()
		{
			if(m_axDAQPilotEngine == null) return -8;
			return m_axDAQPilotEngine.Start();
		}

		public long Stop()
		{
			if(m_axDAQPilotEngine == null) return -8;
			return m_axDAQPilotEngine.Stop();
		}

		/// <summary>
		/// Like GetDProperty, this gives a boxed -8 without an engine.
		/// </summary>
		public object Read()
		{
			if(m_axDAQPilotEngine == null) return -8;
			return m_axDAQPilotEngine.Read();
		}

		public long Write(object vData)
		{
			if(m_axDAQPilotEngine == null) return -8;
			return m_axDAQPilotEngine.Write(vData);
		}
		//*************************************     DAQPilot Methods        *************************************

		//*************************************     Event Arguments         *************************************
		public class DAQPilotDataEventArgs : System.EventArgs
		{
			private int		m_nNumberOfChannel;
			private short[]	m_ChNumList;
			private object	m_Data;

			public DAQPilotDataEventArgs(int nNumberOfChannel, short[] pChNumList, ref object oData)
			{
				m_nNumberOfChannel	= nNumberOfChannel;
				m_ChNumList			= pChNumList;
				m_Data				= oData;
			}

			public int NumberOfChannel
			{
				get
				{
					return m_nNumberOfChannel;
				}
			}

			public short[] ChNumList
			{
				get
				{
					return m_ChNumList;
				}
			}

			public object Data
			{
				get
				{
					return m_Data;
				}
			}
		}

		/// <summary>
		/// Carries the engine's error code and text unchanged to DAQPilotError handlers.
		/// </summary>
		public class DAQPilotErrorEventArgs : System.EventArgs
		{
			private int		m_nErrorCode;
			private string	m_strErrorString;

			public DAQPilotErrorEventArgs(int nErrorCode, string strErrorString)
			{
				m_nErrorCode		= nErrorCode;
				m_strErrorString	= strErrorString;
			}

			public int ErrorCode
			{
				get
				{
					return m_nErrorCode;
				}
			}

			public string ErrorString
			{
				get
				{
					return m_strErrorString;
				}
			}
		}
		//*************************************     Event Arguments         *************************************
	}


	//***********************************************************************
	// Class : DAQPilotWizardProperty
	//***********************************************************************

	[Serializable]
	public class DAQPilotWizardProperty
	{
		#region Class Member Declarations
		/// <summary>
		/// Starts empty, so deserializing a new wizard writes no bytes.
		/// </summary>
		private byte[] m_byArrayBuffer = new byte[0];
		#endregion 
	       
		#region Class Constructor
		public DAQPilotWizardProperty(){}
        #endregion

       
		#region Class Private Function
		/// <summary>
		/// Sizes the buffer to the stream's current length and reads from offset 0; a 64-byte
		/// stream gives a 64-byte buffer. The stream is rewound afterwards for the next Load or
		/// Save.
		/// </summary>
		internal void SerializeStream(ref IStream pStream)
		{
			System.Runtime.InteropServices.ComTypes.STATSTG myStat;
			pStream.Stat(out myStat, 1);
			int streamSize			= (int)myStat.cbSize;
			m_byArrayBuffer			= new byte[streamSize];

			pStream.Seek(0, 0, IntPtr.Zero);
			pStream.Read(m_byArrayBuffer, m_byArrayBuffer.Length, IntPtr.Zero);
			pStream.Seek(0, 0, IntPtr.Zero);
		}

		/// <summary>
		/// Writes the buffer at offset 0 and rewinds, so the caller can Load straight after.
		/// </summary>
		internal void DeSerializeStream(ref IStream pStream)
		{
			pStream.Seek(0, 0, IntPtr.Zero);
			pStream.Write(m_byArrayBuffer, m_byArrayBuffer.Length, IntPtr.Zero);
			pStream.Seek(0, 0, IntPtr.Zero);
		}		
        #endregion 
    }

	//**********************************************************************
	// Class : DAQPilotWizardConverter
	//**********************************************************************
	internal class DAQPilotWizardConverter : TypeConverter
	{
		/// <summary>
		/// Lets the designer turn the wizard into text and back; the text holds none of the state,
		/// which lives in the byte buffer.
		/// </summary>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) 
		{
			if(sourceType == typeof(string)) return true;
			return base.CanConvertFrom(context, sourceType);
		}
		 
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) 
		{
			if(destinationType == typeof(string))  return true;
			return base.CanConvertTo(context, destinationType);
		}
		  
		/// <summary>
		/// Any wizard shows as an empty string in the property grid.
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) 
		{
			if(destinationType == typeof(string)) 
			{
				DAQPilotWizardProperty wizard = (DAQPilotWizardProperty)value;
				return "";
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
		  
		/// <summary>
		/// Text must split into exactly two parts on commas: "a,b" gives a new empty wizard, while
		/// "abc", "" and "a,b,c" throw. The text itself is not used.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) 
		{
			if(value is string) 
			{
				string[] parts			= ((string)value).Split(new char[] {','});
				if (parts.GetLength(0) != 2)
				{
					throw new ArgumentException("Invalid parameter format");
				}
				return new DAQPilotWizardProperty();
			}
			return base.ConvertFrom(context, culture, value);
		}
	}

    //**********************************************************************
	// Class : DAQPilotWizardEditor
	//**********************************************************************
	internal class DAQPilotWizardEditor : UITypeEditor
	{
		/// <summary>
		/// Modal puts an ellipsis button in the grid when there is an object to edit.
		/// </summary>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			if( context != null && context.Instance != null)
			{
				return UITypeEditorEditStyle.Modal;
			}

			return base.GetEditStyle(context);
		}

		/// <summary>
		/// With an editor service present it returns null, and a null assigned to DAQPilotWizard
		/// makes the setter open the engine's property page and save its state. Without a service
		/// the value comes back unchanged.
		/// </summary>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			System.Windows.Forms.Design.IWindowsFormsEditorService editorService = null;

			if ( context != null && context.Instance != null && provider != null)
			{
				editorService = (System.Windows.Forms.Design.IWindowsFormsEditorService)provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService));
				if(editorService != null )
				{
					DAQPilotEngine engine = (DAQPilotEngine)context.Instance;
					return null;
				}
			}

			return value;
		}
	}
	//**********************************************************************
}
