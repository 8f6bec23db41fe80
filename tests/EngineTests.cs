/*
 * These xUnit tests drive the DAQPilotEngine component and reach the inner DAQPILOTAXLib engine
 * through a private field. They cover disposal, status codes, settings and error events, and
 * running tasks. They check which thread the events arrive on, that Read and Write work, and that
 * events are wired once after EndInit. They also cover the wizard property's designer
 * serialization, cloning, type converter, editor and toolbox bitmap. Events are delivered to the
 * creating thread through its message queue, so tests that wait for events pump messages with
 * Pump.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using fenvevia.daqpilot.engine.v1;
using Xunit;

public class EngineTests
{
	/// <summary>
	/// Tries up to 500 times with 10 ms sleeps, so it waits at most about 5 s. DoEvents runs any
	/// work posted to this thread's message queue. On timeout it returns quietly, and the asserts
	/// that follow report the failure.
	/// </summary>
	static void Pump(Func<bool> done)
	{
		for(int i = 0; i < 500 && !done(); i++) { Application.DoEvents(); Thread.Sleep(10); }
	}

	static DAQPILOTAXLib.DAQPilotClass Engine(DAQPilotEngine e)
	{
		// Reads the private field m_axDAQPilotEngine by reflection to reach the wrapped engine. If
		// the field is renamed, GetField gives null and this throws.
		return (DAQPILOTAXLib.DAQPilotClass)typeof(DAQPilotEngine).GetField("m_axDAQPilotEngine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(e);
	}

	[Fact]
	public void DisposedWithItsContainer_EveryCallGivesNoEngineAnswer()
	{
		// Disposing the container must dispose the engine and remove it from Components. After
		// that, every call answers -8, false or null, and ShowPropertyPage and EndTask must not
		// throw.
		var container = new Container();
		var e = new DAQPilotEngine(container);
		Assert.Equal(0, e.Status);
		container.Dispose();
		Assert.Empty(container.Components);
		Assert.Equal(-8, e.Status);
		Assert.Null(e.EnabledChNumList);
		Assert.Equal(-8, e.SetDProperty("Rate", 1.0));
		Assert.Equal(-8, e.GetDProperty("Rate"));
		Assert.Equal(-8, e.EnableSingleChannel(1));
		Assert.Equal(-8, e.SetChannelProperty(1, "Range", 1));
		Assert.Equal(-8, e.GetChannelProperty(1, "Range"));
		Assert.False(e.ShowInstantTestPanel(true, "test"));
		Assert.False(e.CreateTask(0, 0, 0));
		Assert.False(e.LoadTask("task"));
		Assert.Equal(-8, e.Config());
		Assert.Equal(-8, e.Start());
		Assert.Equal(-8, e.Stop());
		Assert.Equal(-8, e.Read());
		Assert.Equal(-8, e.Write(new double[1]));
		e.ShowPropertyPage();
		e.EndTask();
	}

	[Fact]
	public void StatusAndEnabledChannelsFollowTheTaskAndChannels()
	{
		using(var e = new DAQPilotEngine())
		{
			Assert.Equal(0, e.Status);
			// The channel list keeps the order in which channels were enabled, so enabling 3 then
			// 1 gives {3, 1}, not a sorted list.
			Assert.Empty(e.EnabledChNumList);
			e.EnableSingleChannel(3);
			e.EnableSingleChannel(1);
			Assert.Equal(new short[] { 3, 1 }, e.EnabledChNumList);
			Assert.True(e.CreateTask(0, 0, 0));
			// Status is expected to be 2 once a task exists and has not started, and 0 after
			// EndTask, as the stub's constants give.
			Assert.Equal(2, e.Status);
			e.EndTask();
			Assert.Equal(0, e.Status);
		}
	}

	[Fact]
	public void PropertiesRoundTrip_AndANameNeverSetRaisesDAQPilotError()
	{
		using(var e = new DAQPilotEngine())
		{
			int nErrors = 0;
			e.DAQPilotError += (s, a) => { nErrors++; Assert.True(a.ErrorCode < 0); };
			Assert.Equal(0, e.SetDProperty("Rate", 1000.0));
			Assert.Equal(1000.0, e.GetDProperty("Rate"));
			e.EnableSingleChannel(2);
			Assert.Equal(0, e.SetChannelProperty(2, "Range", 5));
			Assert.Equal(5, e.GetChannelProperty(2, "Range"));
			Assert.Equal(0, nErrors);
			// An unknown property name raises one error, and SetChannelProperty on channel 9,
			// which was never enabled, raises the second. That makes the total 2, and each code
			// must be negative.
			Assert.Null(e.GetDProperty("Never"));
			Assert.True(e.SetChannelProperty(9, "Range", 5) < 0);
			Assert.Equal(2, nErrors);
		}
	}

	[Fact]
	public void TaskRuns_DataArrivesOnTheCreatingThread_AndEndTaskStopsIt()
	{
		using(var e = new DAQPilotEngine())
		{
			int nScans = 0, nThread = 0;
			short[] chList = null;
			e.DataArrival += (s, a) => { nScans++; nThread = Thread.CurrentThread.ManagedThreadId; chList = a.ChNumList; };
			// An empty task name must fail before a named task loads.
			Assert.False(e.LoadTask(""));
			Assert.True(e.LoadTask("task"));
			e.EnableSingleChannel(1);
			Assert.Equal(0, e.Config());
			Assert.Equal(0, e.Start());
			Pump(() => nScans > 0);
			// Only the low bit is checked, so the stub's running status 1 passes, as would any odd
			// status.
			Assert.Equal(1, e.Status & 1);
			e.EndTask();
			Assert.Equal(0, e.Status);
			int nAfter = nScans;
			// Waits and pumps after EndTask: if any scan were still queued or produced, nScans
			// would grow past nAfter.
			Thread.Sleep(50);
			Application.DoEvents();
			Assert.True(nAfter > 0);
			Assert.Equal(nAfter, nScans);
			// Without MultiThread, handlers must run on the thread that created the engine, which
			// is why Pump keeps this thread's messages moving.
			Assert.Equal(Thread.CurrentThread.ManagedThreadId, nThread);
			Assert.Equal(new short[] { 1 }, chList);
		}
	}

	[Fact]
	public void WithMultiThread_DataArrivesOnTheEngineThread()
	{
		using(var e = new DAQPilotEngine { MultiThread = true })
		{
			int nThread = 0;
			e.DataArrival += (s, a) => nThread = Thread.CurrentThread.ManagedThreadId;
			e.CreateTask(0, 0, 0);
			e.Start();
			Pump(() => nThread != 0);
			e.EndTask();
			Assert.NotEqual(0, nThread);
			// With MultiThread set, the handler runs on the engine's own thread, so nThread must
			// differ from the test thread.
			Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, nThread);
		}
	}

	[Fact]
	public void ReadGivesTheEnabledChannelsValues_AndWriteRaisesSendComplete()
	{
		using(var e = new DAQPilotEngine())
		{
			int nSent = 0;
			e.SendComplete += (s, a) => nSent++;
			// With no task, Read gives null.
			Assert.Null(e.Read());
			e.CreateTask(0, 0, 0);
			e.EnableSingleChannel(4);
			e.EnableSingleChannel(7);
			// The task was never started, so the scan count is still 0, and the stub gives channel
			// times 1000 plus 0: 4 gives 4000 and 7 gives 7000.
			Assert.Equal(new double[] { 4000, 7000 }, e.Read());
			Assert.Equal(0, e.Write(new double[] { 1.5 }));
			Assert.Equal(1, nSent);
		}
	}

	[Fact]
	public void AfterEndInit_EventsArriveOnce_AndTheEngineHoldsMultiThread()
	{
		using(var e = new DAQPilotEngine())
		{
			ISupportInitialize init = e;
			init.BeginInit();
			init.EndInit();
			// After EndInit, the inner engine must hold the wrapper's MultiThread value, false by
			// default.
			Assert.False(Engine(e).MultiThread);
			int nErrors = 0, nSent = 0, nUpdates = 0, nTimers = 0;
			e.DAQPilotError += (s, a) => nErrors++;
			e.SendComplete += (s, a) => nSent++;
			e.UpdateData += (s, a) => nUpdates++;
			e.TimerInterrupt += (s, a) => nTimers++;
			e.Config();
			e.CreateTask(0, 0, 0);
			e.Write(new double[1]);
			e.Start();
			Pump(() => nUpdates > 0 && nTimers > 0);
			e.EndTask();
			// Config before CreateTask fails exactly once, and the one Write gives exactly one
			// SendComplete. A count of 2 would mean a handler was wired twice during EndInit.
			Assert.Equal(1, nErrors);
			Assert.Equal(1, nSent);
			Assert.True(nUpdates > 0 && nTimers > 0);
		}
	}

	[Fact]
	public void Wizard_SavesSettingsForTheDesigner_LoadsThemIntoAnotherEngine_AndResets()
	{
		using(var a = new DAQPilotEngine())
		using(var b = new DAQPilotEngine())
		{
			PropertyDescriptor prop = TypeDescriptor.GetProperties(a)["DAQPilotWizard"];
			// A fresh engine has nothing for the designer to serialize. The test expects that
			// assigning null makes the wizard capture the current settings.
			Assert.False(prop.ShouldSerializeValue(a));
			a.SetDProperty("Rate", 500.0);
			a.EnableSingleChannel(2);
			a.SetChannelProperty(2, "Range", 10);
			a.DAQPilotWizard = null;
			Assert.True(prop.ShouldSerializeValue(a));

			var stream = new MemoryStream();
			// The wizard value must survive binary serialization and, when assigned to b, carry
			// the Rate, the enabled channel and its Range.
			new BinaryFormatter().Serialize(stream, a.DAQPilotWizard);
			stream.Position = 0;
			b.DAQPilotWizard = (DAQPilotWizardProperty)new BinaryFormatter().Deserialize(stream);
			Assert.Equal(500.0, b.GetDProperty("Rate"));
			Assert.Equal(new short[] { 2 }, b.EnabledChNumList);
			Assert.Equal(10, b.GetChannelProperty(2, "Range"));

			a.MultiThread = true;
			using(var copy = (DAQPilotEngine)((ICloneable)a).Clone())
			{
				Assert.NotSame(a, copy);
				// A clone must copy MultiThread as well as the settings.
				Assert.True(copy.MultiThread);
				Assert.Equal(500.0, copy.GetDProperty("Rate"));
			}
			b.SetDProperty("Rate", 250.0);
			b.DAQPilotWizard = null;
			// After b's Rate changes to 250 and the wizard is assigned null again, the clone must
			// show 250, not the 500 loaded earlier.
			using(var copy = (DAQPilotEngine)((ICloneable)b).Clone())
				Assert.Equal(250.0, copy.GetDProperty("Rate"));

			// Resetting must clear b's channels, leaving nothing to serialize.
			prop.ResetValue(b);
			Assert.Empty(b.EnabledChNumList);
			Assert.False(prop.ShouldSerializeValue(b));
		}
	}

	/// <summary>
	/// Acts as both the editor's context and its service. GetService returns itself for any type,
	/// and ShowDialog always answers OK, so the editor runs without showing any window.
	/// </summary>
	class EditorContext : ITypeDescriptorContext, IWindowsFormsEditorService
	{
		public EditorContext(object instance) { Instance = instance; }
		public object Instance { get; }
		public IContainer Container => null;
		public PropertyDescriptor PropertyDescriptor => null;
		public bool OnComponentChanging() => true;
		public void OnComponentChanged() {}
		public object GetService(Type serviceType) => this;
		public void CloseDropDown() {}
		public void DropDownControl(Control control) {}
		public DialogResult ShowDialog(Form dialog) => DialogResult.OK;
	}

	[Fact]
	public void DesignerConverterAndEditor_GiveWizardsTheEngineAccepts()
	{
		using(var e = new DAQPilotEngine())
		{
			PropertyDescriptor prop = TypeDescriptor.GetProperties(e)["DAQPilotWizard"];
			// An empty wizard converts to "". "a,b" is accepted, while "a" throws
			// ArgumentException.
			Assert.Equal("", prop.Converter.ConvertToString(e.DAQPilotWizard));
			e.DAQPilotWizard = (DAQPilotWizardProperty)prop.Converter.ConvertFromString("a,b");
			Assert.Throws<ArgumentException>(() => prop.Converter.ConvertFromString("a"));

			var editor = (UITypeEditor)prop.GetEditor(typeof(UITypeEditor));
			var context = new EditorContext(e);
			Assert.Equal(UITypeEditorEditStyle.Modal, editor.GetEditStyle(context));
			// With the dialog answering OK, the editor is expected to return null. Setting that
			// null value then makes the property serializable.
			object value = editor.EditValue(context, context, e.DAQPilotWizard);
			Assert.Null(value);
			prop.SetValue(e, value);
			Assert.True(prop.ShouldSerializeValue(e));
		}
	}

	[Fact]
	public void ToolboxBitmapLoads()
	{
		var attribute = (ToolboxBitmapAttribute)TypeDescriptor.GetAttributes(typeof(DAQPilotEngine))[typeof(ToolboxBitmapAttribute)];
		// The toolbox bitmap attribute must find an image for the type, or the assert fails.
		Assert.NotNull(attribute.GetImage(typeof(DAQPilotEngine)));
	}
}
