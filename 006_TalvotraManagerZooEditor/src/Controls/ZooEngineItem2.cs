/*
 * Two ListView rows that display a ZooEngine: assigning Engine rebuilds the row's columns, and the
 * switchboard row also shows its checked state as status text and color.
 */
using Talvotra.Zoo.Helper; 
using System.Windows.Forms; 
using System.Drawing; 
 
namespace Talvotra.Manager.ZooEditor.Controls { 
	internal sealed class SwicthboardViewItem : ListViewItem { 
		private static readonly Color DisabledEngineColor = SystemColors.GrayText; 
 
		private ZooEngine _engine; 
 
		public SwicthboardViewItem(ZooEngine engine, bool enabled) { 
			// Checked is set before Engine because the Engine setter runs UpdateItem, which reads
			// Checked to pick the status text and color.
			this.Checked = enabled; 
			Engine = engine; 
		} 
 
		public ZooEngine Engine { 
			get { 
				return _engine; 
			} 
			internal set { 
				_engine = value; 
				this.UpdateItem(); 
			} 
		} 
		 
		public void UpdateItem() { 
			// Clearing first keeps repeated UpdateItem calls from appending extra columns.
			this.SubItems.Clear(); 
			this.Text = _engine.displayName; 
			this.SubItems.Add(_engine.name); 
			this.SubItems.Add(this.Checked ? "enabled" : "disabled"); 
 
			// Status text and color reflect Checked only as of the last UpdateItem call.
			if(this.Checked) { 
				this.ForeColor = SystemColors.WindowText; 
			} else { 
				this.ForeColor = DisabledEngineColor; 
			} 
		} 
	} 
 
	internal class ZooEngineItem2 : ListViewItem { 
		private ZooEngine _engine; 
 
		public ZooEngineItem2(ZooEngine engine) { 
			Engine = engine; 
		} 
 
		public ZooEngine Engine { 
			get { 
				return _engine; 
			} 
			internal set { 
				_engine = value; 
				this.UpdateItem(); 
			} 
		} 
 
		public void UpdateItem() { 
			// Same rebuild, with display name and name columns only.
			this.SubItems.Clear(); 
			this.Text = _engine.displayName; 
			this.SubItems.Add(_engine.name); 
		} 
	} 
} 
