namespace Common
{
  class PythonTabPage2 : System.Windows.Forms.TabPage
  {
    Talvotra.Ape.Editor.Zoo.PythonControl pythonControl;

    public PythonTabPage2(Talvotra.Ape.Editor.Zoo.IZooEngineWorker zooWorker)
    {
      pythonControl = new Talvotra.Ape.Editor.Zoo.PythonControl(zooWorker);
      InitializeComponent();
    }

    void InitializeComponent()
    {
      Text = App.Popup.StringTable.ReadSegment4266Len12();
      SuspendLayout();
      //
      //pythonControl
      //
      pythonControl.Dock = System.Windows.Forms.DockStyle.Fill;
      //
      //this
      //
      Controls.Add(pythonControl);
      ResumeLayout(false);
    }
  }
}
