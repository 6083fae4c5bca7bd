/*
 * Shows a borderless black window filled by a rich text box whose text creeps upward until the
 * user clicks it. A timer reads the box's scroll point through SendMessage, adds one to Y and
 * writes the point back, so the form has no scroll state of its own.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace AboutUI
{
	///
	/// Displays slowly scrolling text; closes on a mouse click
	///
	class ScrollForm : Form
	{
		#region P/Invoke declarations

		public const Int32 UserMessage = 0x0400;
		/// <summary>
		/// Rich edit messages that get and set the scroll position as a point passed by reference.
		/// </summary>
		public const Int32 GetScrollPosMessage = 0x0400 + 221;
		public const Int32 SetScrollPosMessage = 0x0400 + 222;

		public struct ScrollPoint
		{
			public Int32 X;
			public Int32 Y;
		}

		[DllImport("user32", EntryPoint = "SendMessage")]
		public static extern Int32 SendMessage(IntPtr hWnd, Int32 msg, Int32 wParam, ref ScrollPoint lParam);

		#endregion

		private System.ComponentModel.IContainer components;
		private RichTextBox textBox;
		private Timer timer;

		public ScrollForm()
		{
			InitializeComponent();
		}

		ScrollPoint OldScrollPos()
		{
			ScrollPoint pos = new ScrollPoint();
			SendMessage(textBox.Handle, GetScrollPosMessage, 0, ref pos);
			return pos;
		}
		void OldScrollPos(ScrollPoint pos)
		{
			SendMessage(textBox.Handle, SetScrollPosMessage, 0, ref pos);
		}

		void timer_Tick(object sender, EventArgs e)
		{
			// The timer starts at 1000 ms, so scrolling begins after a one-second pause and then
			// steps every 20 ms, about 50 steps a second.
			if (timer.Interval != 20)
				timer.Interval = 20;
			ScrollPoint p = OldScrollPos();
            p.Y ++;
			OldScrollPos(p);
		}

		private void textBox_MouseClick(object sender, MouseEventArgs e)
		{
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			textBox = new RichTextBox();
			timer = new Timer(components);
			SuspendLayout();
			// 
			// textBox
			// 
			textBox.BackColor = Color.Black;
			textBox.BorderStyle = BorderStyle.None;
			textBox.Dock = DockStyle.Fill;
			textBox.ForeColor = Color.Aquamarine;
			textBox.Location = new Point(0, 0);
			textBox.Name = "textBox";
			textBox.ScrollBars = RichTextBoxScrollBars.None;
			textBox.Size = new Size(600, 400);
			textBox.TabIndex = 0;
			textBox.TabStop = false;
			textBox.Text = "";
			textBox.MouseClick += new MouseEventHandler(textBox_MouseClick);
			// 
			// timer
			// 
			timer.Enabled = true;
			timer.Interval = 1000;
			timer.Tick += new EventHandler(timer_Tick);
			// 
			// ScrollForm
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(600, 400);
			Controls.Add(textBox);
			DoubleBuffered = true;
			FormBorderStyle = FormBorderStyle.None;
			Name = "ScrollForm";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "ScrollForm";
			ResumeLayout(false);
		}
	}
}
