namespace App.Popup
{
	using System.Collections.Specialized;

	using System;
	using System.Drawing;
	using System.Collections;
	using System.Windows.Forms;

	/// <summary>
	/// Popup list for picking an item next to the code text box.
	/// </summary>
	internal class ItemPickerForm : System.Windows.Forms.Form
	{
		#region properties

		const int DefaultRowHeight = 18;

		private StringCollection items = new StringCollection();
		private ListView listView;
		private ColumnHeader columnHeader1;
		private CodeTextBox owner;
		private Timer m_visibilityWatchTimer = new Timer();
		private System.ComponentModel.Container components;

		/// <summary>
		/// The items shown in the list
		/// </summary>
		public StringCollection Items { get { return items; } }

		/// <summary>
		/// Height of a row
		/// </summary>
		internal int RowHeight
		{
			get
			{
				return DefaultRowHeight;
			}
		}

		#endregion

		#region methods

		/// <summary>
		/// Recalculate the width of the column by padding 25 pixels from the form width
		/// </summary>
		public void ShrinkColumnToForm()
		{
			// With a 160 pixel form the column becomes 135 pixels, leaving room for the vertical
			// scroll bar.
			columnHeader1.Width = Width - 25;
		}

		/// <summary>
		/// Resize column to the form width
		/// </summary>
		public void SyncColumnWidth()
		{
			columnHeader1.Width = this.Width;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="owner"></param>
		public ItemPickerForm(CodeTextBox owner)
		{
			InitializeComponent();

			this.Font = new Font(StringTable.ReadSegment7094Len22(), 10);

			System.Drawing.Text.InstalledFontCollection i = new System.Drawing.Text.InstalledFontCollection();

			foreach (FontFamily j in i.Families)
			{
				// Uses the preferred family only when it is installed; otherwise the font set
				// above stays.
				if (j.Name.Equals(StringTable.ReadSegment21696Len16()))
				{
					this.Font = new Font(j, 10);
					break;
				}
			}

			this.owner = owner;

			this.HScroll = false;

			// EventHandlers
			listView.MouseUp += new MouseEventHandler(OnListMouseUp);
			listView.KeyUp += new KeyEventHandler(OnListKeyUp);
			listView.MouseDoubleClick += new MouseEventHandler(OnListMouseDoubleClick);

			m_visibilityWatchTimer.Tick += new EventHandler(m_visibilityWatchTimer_Tick);
			// Polls every 500 ms, so hiding can lag a focus loss by up to half a second.
			m_visibilityWatchTimer.Interval = 500;
			m_visibilityWatchTimer.Start();
		}

		private void m_visibilityWatchTimer_Tick(object sender, System.EventArgs e)
		{
			// The popup hides only when neither it, its list nor the editor holds focus, so
			// clicking into the list does not close it.
			if (!this.Focused
				&& !owner.Focused
				&& !listView.Focused
				&& this.Visible)
			{
				this.Visible = false;
				// Clears the editor's completion state together with hiding so the two stay in
				// step.
				owner.CompletionActive = false;
			}
		}

		private void OnListMouseDoubleClick(object sender, MouseEventArgs e)
		{
			owner.oy();
		}

		private void OnListKeyUp(object sender, KeyEventArgs e)
		{
			// Focus goes back to the editor after each key or click, so typing keeps going into
			// the code.
			owner.Focus();
		}

		private void OnListMouseUp(object sender, MouseEventArgs e)
		{
			owner.Focus();
		}

		/// <summary>
		/// The selected string, or null when none is selected
		/// </summary>
		public string SelectedText
		{
			get
			{
				if (listView.SelectedItems.Count == 0)
					return null;

				return listView.SelectedItems[0].Text;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Initialize the form
		/// </summary>
		private void InitializeComponent()
		{
			listView = new System.Windows.Forms.ListView();
			columnHeader1 = new System.Windows.Forms.ColumnHeader();
			SuspendLayout();
			// 
			// listView
			// 
			listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																			columnHeader1});
			listView.Dock = System.Windows.Forms.DockStyle.Fill;
			listView.FullRowSelect = true;
			listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			listView.HideSelection = false;
			listView.LabelWrap = false;
			listView.Location = new System.Drawing.Point(0, 0);
			listView.MultiSelect = false;
			listView.Name = StringTable.ReadSegment13548Len32();
			listView.Size = new System.Drawing.Size(160, 180);
			listView.Sorting = System.Windows.Forms.SortOrder.Ascending;
			listView.TabIndex = 1;
			listView.UseCompatibleStateImageBehavior = false;
			listView.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			columnHeader1.Width = 160;
			// 
			// form
			// 
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			ClientSize = new System.Drawing.Size(160, 180);
			ControlBox = false;
			Controls.Add(listView);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			MaximizeBox = false;
			MaximumSize = new System.Drawing.Size(170, 200);
			MinimizeBox = false;
			Name = StringTable.ReadSegment14490Len32();
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			Text = StringTable.ReadSegment14490Len32();
			TopMost = true;
			VisibleChanged += new System.EventHandler(this.OnVisibleChanged);
			ResumeLayout(false);
		}

		/// <summary>
		/// The current selected index
		/// </summary>
		internal int SelectedIndex
		{
			get
			{
				if (listView.SelectedIndices.Count == 0)
					return -1;

				return listView.SelectedIndices[0];
			}
			set
			{
				// Throws ArgumentOutOfRangeException for an index outside the list; -1 cannot be
				// set to clear the selection.
				ListViewItem item = listView.Items[value];
				item.Selected = true;
				// Scrolls so the chosen row is the first visible one.
				listView.TopItem = item;
			}
		}

		/// <summary>
		/// Fill the list with the items
		/// </summary>
		internal void LoadItems()
		{
			this.listView.Items.Clear();
			foreach (string item in items)
			{
				listView.Items.Add(item);
			}
		}

		/// <summary>
		/// Sort the items case-insensitively and convert to stringcollection
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnVisibleChanged(object sender, System.EventArgs e)
		{
			// Runs on both show and hide; LoadItems is not called here, so the ListView keeps its
			// old rows until LoadItems runs again.
			ArrayList a = new ArrayList(items);
			// CaseInsensitiveComparer uses the current culture, so this order can differ from the
			// ListView's own Ascending sort.
			a.Sort(new CaseInsensitiveComparer());
			// Replacing the collection means a reference to Items taken before the form was shown
			// or hidden no longer sees later additions, so callers should read Items again after a
			// visibility change.
			items = new StringCollection();
			items.AddRange((string[])a.ToArray(typeof(string)));
		}

		/// <summary>
		/// Resize the list to the form height
		/// </summary>
		public void SyncListHeight()
		{
			listView.Height = this.Height;
		}

		#endregion

	}
}
