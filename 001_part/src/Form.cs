/*
 * Lets the user pick a file, connects to a NOAHlink device over I2C through CTK, and hands the
 * opened file stream to AudioPlayer for playback. Browse does the one-time CTK setup, retries the
 * debug connection, and opens the file. Play enables audio on the device, sends the slider volumes
 * and starts the player. A 200 ms timer then refreshes seek and FIFO display and calls KeepPlaying
 * until the player leaves PLAYING. Stop and form close stop the player and disable audio; close
 * also closes the protocol.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using com.signaklara.ctk;

public class Form : System.Windows.Forms.Form
{
	private AudioPlayer				audioPlayer;
	/// <summary>
	/// Stays null until Browse first creates it; Browse skips CTK setup once it is set.
	/// </summary>
	private IDebugInterface 		debugInterface;
	private IProtocol				protocol;

	private System.Windows.Forms.GroupBox groupBoxFile;
	private System.Windows.Forms.GroupBox groupBoxControl;
	private System.Windows.Forms.GroupBox groupBoxFIFOState;
	private System.Windows.Forms.GroupBox groupBoxVolume;
	private System.Windows.Forms.TextBox textBoxFilename;
	private System.Windows.Forms.Button buttonBrowse;
	private System.Windows.Forms.Button buttonPlay;
	private System.Windows.Forms.Button buttonStop;
	private System.Windows.Forms.TrackBar trackBarSeek;
	private System.Windows.Forms.TrackBar trackBarVolumeLeft;
	private System.Windows.Forms.TrackBar trackBarVolumeRight;
	private System.Windows.Forms.ProgressBar progressBarFIFOState;
	private System.Windows.Forms.Label label1;
	private System.Windows.Forms.Label label2;
	private System.Windows.Forms.Timer updateTimer;
	private System.ComponentModel.IContainer components;

	public Form()
	{
		//
		// Required for Windows Form Designer support
		//
		InitializeComponent();

		// Browse checks debugInterface for null to decide whether CTK still has to be initialized.
		debugInterface = null;
		protocol = null;
		audioPlayer = new AudioPlayer();
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
			if(components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}

	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.groupBoxFile = new System.Windows.Forms.GroupBox();
		this.buttonBrowse = new System.Windows.Forms.Button();
		this.textBoxFilename = new System.Windows.Forms.TextBox();
		this.groupBoxControl = new System.Windows.Forms.GroupBox();
		this.buttonStop = new System.Windows.Forms.Button();
		this.buttonPlay = new System.Windows.Forms.Button();
		this.trackBarSeek = new System.Windows.Forms.TrackBar();
		this.groupBoxFIFOState = new System.Windows.Forms.GroupBox();
		this.progressBarFIFOState = new System.Windows.Forms.ProgressBar();
		this.groupBoxVolume = new System.Windows.Forms.GroupBox();
		this.label2 = new System.Windows.Forms.Label();
		this.label1 = new System.Windows.Forms.Label();
		this.trackBarVolumeRight = new System.Windows.Forms.TrackBar();
		this.trackBarVolumeLeft = new System.Windows.Forms.TrackBar();
		this.updateTimer = new System.Windows.Forms.Timer(this.components);
		this.groupBoxFile.SuspendLayout();
		this.groupBoxControl.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.trackBarSeek)).BeginInit();
		this.groupBoxFIFOState.SuspendLayout();
		this.groupBoxVolume.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.trackBarVolumeRight)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.trackBarVolumeLeft)).BeginInit();
		this.SuspendLayout();
		// 
		// groupBoxFile
		// 
		this.groupBoxFile.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.buttonBrowse,
																				   this.textBoxFilename});
		this.groupBoxFile.Location = new System.Drawing.Point(8, 8);
		this.groupBoxFile.Name = "groupBoxFile";
		this.groupBoxFile.Size = new System.Drawing.Size(280, 48);
		this.groupBoxFile.TabIndex = 3;
		this.groupBoxFile.TabStop = false;
		this.groupBoxFile.Text = "File";
		// 
		// buttonBrowse
		// 
		this.buttonBrowse.Location = new System.Drawing.Point(256, 16);
		this.buttonBrowse.Name = "buttonBrowse";
		this.buttonBrowse.Size = new System.Drawing.Size(16, 24);
		this.buttonBrowse.TabIndex = 0;
		this.buttonBrowse.Text = ">";
		this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
		// 
		// textBoxFilename
		// 
		this.textBoxFilename.Enabled = false;
		this.textBoxFilename.Location = new System.Drawing.Point(8, 16);
		this.textBoxFilename.Name = "textBoxFilename";
		this.textBoxFilename.Size = new System.Drawing.Size(240, 20);
		this.textBoxFilename.TabIndex = 0;
		this.textBoxFilename.Text = "textBox1";
		// 
		// groupBoxControl
		// 
		this.groupBoxControl.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.buttonStop,
																					  this.buttonPlay,
																					  this.trackBarSeek});
		this.groupBoxControl.Location = new System.Drawing.Point(8, 56);
		this.groupBoxControl.Name = "groupBoxControl";
		this.groupBoxControl.Size = new System.Drawing.Size(280, 96);
		this.groupBoxControl.TabIndex = 0;
		this.groupBoxControl.TabStop = false;
		this.groupBoxControl.Text = "Control";
		// 
		// buttonStop
		// 
		this.buttonStop.Location = new System.Drawing.Point(144, 24);
		this.buttonStop.Name = "buttonStop";
		this.buttonStop.TabIndex = 1;
		this.buttonStop.Text = "Stop";
		this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
		// 
		// buttonPlay
		// 
		this.buttonPlay.Location = new System.Drawing.Point(40, 24);
		this.buttonPlay.Name = "buttonPlay";
		this.buttonPlay.TabIndex = 0;
		this.buttonPlay.Text = "Play";
		this.buttonPlay.Click += new System.EventHandler(this.buttonPlay_Click);
		// 
		// trackBarSeek
		// 
		this.trackBarSeek.AutoSize = false;
		this.trackBarSeek.LargeChange = 1000;
		this.trackBarSeek.Location = new System.Drawing.Point(8, 56);
		this.trackBarSeek.Name = "trackBarSeek";
		this.trackBarSeek.Size = new System.Drawing.Size(264, 42);
		this.trackBarSeek.TabIndex = 2;
		this.trackBarSeek.TickStyle = System.Windows.Forms.TickStyle.None;
		this.trackBarSeek.Scroll += new System.EventHandler(this.trackBarSeek_Scroll);
		// 
		// groupBoxFIFOState
		// 
		this.groupBoxFIFOState.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.progressBarFIFOState});
		this.groupBoxFIFOState.Location = new System.Drawing.Point(8, 152);
		this.groupBoxFIFOState.Name = "groupBoxFIFOState";
		this.groupBoxFIFOState.Size = new System.Drawing.Size(280, 48);
		this.groupBoxFIFOState.TabIndex = 2;
		this.groupBoxFIFOState.TabStop = false;
		this.groupBoxFIFOState.Text = "FIFO State";
		// 
		// progressBarFIFOState
		// 
		this.progressBarFIFOState.Location = new System.Drawing.Point(8, 16);
		this.progressBarFIFOState.Name = "progressBarFIFOState";
		this.progressBarFIFOState.Size = new System.Drawing.Size(264, 23);
		this.progressBarFIFOState.Step = 0;
		this.progressBarFIFOState.TabIndex = 0;
		// 
		// groupBoxVolume
		// 
		this.groupBoxVolume.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.label2,
																					  this.label1,
																					  this.trackBarVolumeRight,
																					  this.trackBarVolumeLeft});
		this.groupBoxVolume.Location = new System.Drawing.Point(296, 8);
		this.groupBoxVolume.Name = "groupBoxVolume";
		this.groupBoxVolume.Size = new System.Drawing.Size(72, 192);
		this.groupBoxVolume.TabIndex = 1;
		this.groupBoxVolume.TabStop = false;
		this.groupBoxVolume.Text = "Volume";
		// 
		// label2
		// 
		this.label2.Location = new System.Drawing.Point(48, 168);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(16, 16);
		this.label2.TabIndex = 3;
		this.label2.Text = "R";
		// 
		// label1
		// 
		this.label1.Location = new System.Drawing.Point(16, 168);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(16, 16);
		this.label1.TabIndex = 2;
		this.label1.Text = "L";
		// 
		// trackBarVolumeRight
		// 
		this.trackBarVolumeRight.AutoSize = false;
		this.trackBarVolumeRight.Location = new System.Drawing.Point(40, 16);
		this.trackBarVolumeRight.Maximum = 139;
		this.trackBarVolumeRight.Name = "trackBarVolumeRight";
		this.trackBarVolumeRight.Orientation = System.Windows.Forms.Orientation.Vertical;
		this.trackBarVolumeRight.Size = new System.Drawing.Size(42, 152);
		this.trackBarVolumeRight.TabIndex = 1;
		this.trackBarVolumeRight.TickStyle = System.Windows.Forms.TickStyle.None;
		this.trackBarVolumeRight.Value = 89;
		this.trackBarVolumeRight.Scroll += new System.EventHandler(this.trackBarVolumeRight_Scroll);
		// 
		// trackBarVolumeLeft
		// 
		this.trackBarVolumeLeft.AutoSize = false;
		this.trackBarVolumeLeft.Location = new System.Drawing.Point(8, 16);
		this.trackBarVolumeLeft.Maximum = 139;
		this.trackBarVolumeLeft.Name = "trackBarVolumeLeft";
		this.trackBarVolumeLeft.Orientation = System.Windows.Forms.Orientation.Vertical;
		this.trackBarVolumeLeft.Size = new System.Drawing.Size(42, 152);
		this.trackBarVolumeLeft.TabIndex = 0;
		this.trackBarVolumeLeft.TickStyle = System.Windows.Forms.TickStyle.None;
		this.trackBarVolumeLeft.Value = 89;
		this.trackBarVolumeLeft.Scroll += new System.EventHandler(this.trackBarVolumeLeft_Scroll);
		// 
		// updateTimer
		// 
		this.updateTimer.Interval = 200;
		this.updateTimer.Enabled = false;
		this.updateTimer.Tick += new System.EventHandler(this.updateTimer_Tick);
		// 
		// Form
		// 
		this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		this.ClientSize = new System.Drawing.Size(384, 213);
		this.Controls.AddRange(new System.Windows.Forms.Control[] {
																	  this.groupBoxVolume,
																	  this.groupBoxFIFOState,
																	  this.groupBoxFile,
																	  this.groupBoxControl});
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "Form";
		this.Text = "NOAHlink Streaming Audio Sample for Ezairo 7100";
		this.Load += new System.EventHandler(this.Form_Load);
		this.Closed += new System.EventHandler(this.Form_Closed);
		this.groupBoxFile.ResumeLayout(false);
		this.groupBoxControl.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(this.trackBarSeek)).EndInit();
		this.groupBoxFIFOState.ResumeLayout(false);
		this.groupBoxVolume.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(this.trackBarVolumeRight)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.trackBarVolumeLeft)).EndInit();
		this.ResumeLayout(false);

	}

	[STAThread]
	static void Main() 
	{
		Application.Run(new Form());
	}

	private void Form_Load(object sender, System.EventArgs e)
	{
		Size		_size;

		_size = trackBarSeek.Size;
		// The designer gives these trackbars 42 pixel heights (AutoSize off); here they are
		// narrowed to 24 at load.
		_size.Height = 24;
		trackBarSeek.Size = _size;
		_size = trackBarVolumeLeft.Size;
		_size.Width = 24;
		trackBarVolumeLeft.Size = _size;
		trackBarVolumeRight.Size = _size;
		// Browse closes the form on cancel or failure, so controls are refreshed only on success.
		if (Browse())
		{
			UpdateActivation();
			UpdateStatus();
		}
	}

	private bool Browse()
	{
		OpenFileDialog	ofd;

		// The form stays hidden through the dialog and connection and is shown again only when
		// Browse succeeds.
		Visible = false;
		ofd = new OpenFileDialog();
		ofd.Filter = "MP3 Files (*.mp3)|*.mp3|All Files|*.*";
		ofd.CheckFileExists = true;
		ofd.FileName = "";
		
		if (ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
		{
			Close();
			return false;
		}
		String	filename = ofd.FileName;
		textBoxFilename.Text = filename;
		if (debugInterface == null)
		{
			try
			{
				ICommunicationManager	cm;
				ICommunicationInterface	ci;

				cm = new CCommunicationManagerClass();

				ci = cm.GetCommunicationInterface("NOAHlink");

				protocol = ci.CreateProtocol("I2C");

				protocol.Init("ear=left;iovoltage=1.8V;batteryvoltage=1.35V;", "address=96;");

				//Create the debug interface that implements the advanced debug functionality 
				debugInterface = cm.CreateDebugInterface(protocol, "fulldebug");

				String	noahlinkHandleString;
				noahlinkHandleString = protocol.SpecialFunction("GetNOAHlinkHandle");
				// The special function returns the handle as text, which is parsed to a byte (0 to
				// 255) for the player.
				audioPlayer.NOAHlinkHandle = Byte.Parse(noahlinkHandleString);
			}
			catch (COMException e)
			{
				MessageBox.Show(this, String.Format("CTK Initialization failed: {0}", e.Message), "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				Close();
				return false;
			}
		}
		bool	connected = false;
		// Connect is retried until it succeeds or the user picks Cancel, which closes the form.
		while (!connected)
		{
			try
			{
				debugInterface.Connect();
				connected = true;
			}
			catch (COMException e)
			{
				if (MessageBox.Show(this, String.Format("Connect failed: {0}", e.Message), "Error",
					MessageBoxButtons.RetryCancel) != DialogResult.Retry)
				{
					Close();
					return false;
				}
			}
		}
		// DataStream will be closed when audioPlayer is garbage collected.
		audioPlayer.DataStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
		// The seek slider range is the file length in bytes, so slider values are byte offsets
		// into the stream.
		trackBarSeek.Maximum = (int) audioPlayer.DataStream.Length;
		Visible = true;
		return true;
	}

	private void UpdateActivation()
	{
		bool	isPlaying;

		// Only PLAYING locks play, seek and browse; every other state is treated as idle.
		isPlaying = (audioPlayer.State == AudioPlayer.STATE.PLAYING);
		buttonPlay.Enabled = !isPlaying;
		buttonStop.Enabled = isPlaying;
		trackBarSeek.Enabled = !isPlaying;
		buttonBrowse.Enabled = !isPlaying;
	}

	private void UpdateStatus()
	{
		trackBarSeek.Value = (int) audioPlayer.PlayPosition;
		// The progress bar keeps its default 0 to 100 range, so FIFOState must fall in it or the
		// assignment throws.
		progressBarFIFOState.Value = audioPlayer.FIFOState;
	}

	private void buttonBrowse_Click(object sender, System.EventArgs e)
	{
		if (Browse())
		{
			UpdateActivation();
			UpdateStatus();
		}
	}

	private void Form_Closed(object sender, System.EventArgs e)
	{
		updateTimer.Enabled = false;
		// Stopping and disabling audio is needed only when the player is not already stopped.
		if (audioPlayer.State != AudioPlayer.STATE.STOPPED)
		{
			audioPlayer.StopPlaying();
			DisableAudio();
		}
		if (protocol != null)
		{
			protocol.Close();
		}
		// free the AudioPlayer object to free its DataStream.
		audioPlayer = null;	
	}
	
	private void buttonPlay_Click(object sender, System.EventArgs e)
	{
		EnableAudio();
		// Calling the scroll handlers directly pushes the current slider volumes to the player
		// before it starts.
		trackBarVolumeLeft_Scroll(null, null);
		trackBarVolumeRight_Scroll(null, null);
		audioPlayer.StartPlaying();
		UpdateActivation();
		UpdateStatus();
		updateTimer.Enabled = true;
	}

	private void buttonStop_Click(object sender, System.EventArgs e)
	{
		audioPlayer.StopPlaying();
		DisableAudio();
		UpdateActivation();
		UpdateStatus();
		updateTimer.Enabled = false;
	}

	private void updateTimer_Tick(object sender, System.EventArgs e)
	{
		UpdateStatus();
		//Check if the AudioPlayer object (and thus the filestream) is to be collected by the garbage collector
		if (audioPlayer != null)
			if (audioPlayer.State == AudioPlayer.STATE.PLAYING)
			{
				audioPlayer.KeepPlaying();
			} else {
				// The player left PLAYING on its own, so the timer stops, device audio is disabled
				// and the buttons are re-enabled.
				updateTimer.Enabled = false;
				DisableAudio();					
				UpdateActivation();
			}
	}

	private void trackBarSeek_Scroll(object sender, System.EventArgs e)
	{
		if (audioPlayer.State != AudioPlayer.STATE.PLAYING)
		{
			// Seeking is allowed only while not playing; the slider value is used directly as the
			// stream byte offset.
			audioPlayer.DataStream.Position = trackBarSeek.Value;
		}
	}

	private void trackBarVolumeLeft_Scroll(object sender, System.EventArgs e)
	{
		// Volume is the slider value minus its maximum, giving -139 to 0; the default 89 yields
		// -50, the top yields 0.
		audioPlayer.VolumeLeft = trackBarVolumeLeft.Value - trackBarVolumeLeft.Maximum;
	}

	private void trackBarVolumeRight_Scroll(object sender, System.EventArgs e)
	{
		audioPlayer.VolumeRight = trackBarVolumeRight.Value - trackBarVolumeRight.Maximum;
	}

	// Enable Audio via protocol functions
	private void EnableAudio()
	{
		byte[]	data = new byte[] {90};
		byte[] dataOut = null;
		// This write is made before the EnableAudio special function is called.
		protocol.SendReceive(1, 0, ref data, ref dataOut);
		protocol.SpecialFunction("EnableAudio");
	}

	// Disable Audio via protocol functions
	private void DisableAudio()
	{
		protocol.SpecialFunction("DisableAudio");
		// The debug interface is connected again after audio is disabled.
		debugInterface.Connect();
	}
}
