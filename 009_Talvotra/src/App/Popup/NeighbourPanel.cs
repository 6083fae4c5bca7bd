/*
 * Starts hidden, disabled and unpadded, and copies a neighbour control's width whenever that
 * control resizes.
 */
namespace App.Popup
{
  partial class NeighbourPanel : System.Windows.Forms.TableLayoutPanel
  {
    private readonly System.Windows.Forms.Control neighbour;
    System.Windows.Forms.Label label;
    private System.ComponentModel.IContainer components = null;

    public NeighbourPanel(System.Windows.Forms.Control neighbour)
    {
      this.neighbour = neighbour;
      InitializeComponent();
    }

    void InitializeComponent()
    {
      Visible = false;
      Enabled = false;
      Name = StringTable.ReadSegment10546Len20();
      Padding = new System.Windows.Forms.Padding(0);
      Margin = new System.Windows.Forms.Padding(0);

      neighbour.Resize += new System.EventHandler(OnNeighbourResize);

      Talvotra.Ape.Editor.Controls.UITools.SetGoodFont(this);

      label = new System.Windows.Forms.Label();
      label.Margin = new System.Windows.Forms.Padding(0);
      label.Padding = new System.Windows.Forms.Padding(0);
      label.Dock = System.Windows.Forms.DockStyle.Fill;
      label.Click += new System.EventHandler(OnLabelClick);
    }

    void OnNeighbourResize(object sender, System.EventArgs e)
    {
      // Width is first synced on the neighbour's first Resize, not at construction.
      Width = neighbour.Width;
    }

    void OnLabelClick(object sender, System.EventArgs e)
    {
      xo();
    }
  }
}
