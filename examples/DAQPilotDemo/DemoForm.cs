/*
 * Shows the data-acquisition engine component in a Windows Forms window. On load it creates a
 * task, enables channels 0 and 1, configures the task and starts it. Each data event adds one
 * list-box line with a value per channel, errors are listed the same way, and closing the form
 * ends the task.
 */
using System;
using System.Windows.Forms;
using fenvevia.daqpilot.engine.v1;

namespace DAQPilotDemo
{
	public class DemoForm : Form
	{
		private System.ComponentModel.IContainer components = null;
		private DAQPilotEngine daqPilotEngine1;
		private ListBox listBox1;

		public DemoForm()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.daqPilotEngine1 = new fenvevia.daqpilot.engine.v1.DAQPilotEngine(this.components);
			this.listBox1 = new System.Windows.Forms.ListBox();
			((System.ComponentModel.ISupportInitialize)(this.daqPilotEngine1)).BeginInit();
			this.SuspendLayout();
			//
			// daqPilotEngine1
			//
			this.daqPilotEngine1.DataArrival += new fenvevia.daqpilot.engine.v1.DAQPilotEngine.DataArrivalEventHandler(this.daqPilotEngine1_DataArrival);
			this.daqPilotEngine1.DAQPilotError += new fenvevia.daqpilot.engine.v1.DAQPilotEngine.DAQPilotErrorEventHandler(this.daqPilotEngine1_DAQPilotError);
			//
			// listBox1
			//
			this.listBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBox1.Name = "listBox1";
			//
			// DemoForm
			//
			this.ClientSize = new System.Drawing.Size(400, 300);
			this.Controls.Add(this.listBox1);
			this.Name = "DemoForm";
			this.Text = "DAQPilot demo";
			this.Load += new System.EventHandler(this.DemoForm_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DemoForm_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.daqPilotEngine1)).EndInit();
			this.ResumeLayout(false);
		}

		private void DemoForm_Load(object sender, EventArgs e)
		{
			daqPilotEngine1.CreateTask(0, 0, 0);
			daqPilotEngine1.EnableSingleChannel(0);
			daqPilotEngine1.EnableSingleChannel(1);
			daqPilotEngine1.Config();
			daqPilotEngine1.Start();
		}

		private void daqPilotEngine1_DataArrival(object sender, DAQPilotEngine.DAQPilotDataEventArgs e)
		{
			// The data comes in as an object and is cast to a double array holding one value per
			// channel, in the same order as ChNumList.
			double[] data = (double[])e.Data;
			string line = "";
			for(int i = 0; i < e.NumberOfChannel; i++)
				line += "CH" + e.ChNumList[i] + ": " + data[i] + "  ";
			listBox1.Items.Add(line);
		}

		private void daqPilotEngine1_DAQPilotError(object sender, DAQPilotEngine.DAQPilotErrorEventArgs e)
		{
			listBox1.Items.Add("Error " + e.ErrorCode + ": " + e.ErrorString);
		}

		private void DemoForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			daqPilotEngine1.EndTask();
		}

		[STAThread]
		static void Main()
		{
			Application.Run(new DemoForm());
		}
	}
}
