/*
 * Shows a small video-capture dialog that previews a chosen device and, if closed with OK, passes
 * the file name given to the constructor to Video.Frame. On load it reads saved settings and form
 * layout from an INI file, fills the Device menu from Video.ListDevice, restores the saved device
 * index and starts the preview. Choosing another device restarts the preview. On closing it stops
 * the capture and writes the device index and form state back to the INI file.
 */
namespace Library {
  using System; 
  using System.Drawing; 
  using System.ComponentModel; 
  using System.Windows.Forms; 

  public class FormCapture : Form {
    System.ComponentModel.Container components = null;
    MainMenu MenuMain;
    MenuItem MainDevice;
    Button PushOK;
    Button PushCancel;
    public VideoCapture Video;
    string IName;  // INI ファイル名
    public InitFile Init;  // INI ファイル
    int Device;
    string FName;

    public FormCapture(string file_name) {
      InitializeComponent();
      Video = new VideoCapture();
      // INI ファイル
      var a = new AssemblyInfo();
      var s = a.RPath;
      IName = s + "LibFormCapture.Init";
      Init = new InitFile();
      // ビデオキャプチャの情報
      Device = 0;
      FName = file_name;
    }

    void VideoStart() {
      // Closing first lets a device change reopen capture on the new index.
      VideoStop();
      bool error = false;
      int cap_x, cap_y;
      int disp_x, disp_y;
      cap_x = 200;
      cap_y = 150;
      disp_x = 4;
      disp_y = 4;
      // キャプチャの開始
      try {
        // The 4,4 offset with 200 by 150 fits inside the 206-wide client area, above the buttons
        // at y 156.
        Video.Open(Device, disp_x, disp_y, cap_x, cap_y, Handle);
      }
      catch (Exception ex) {
        MessageBox.Show(this, ex.Message, 
          "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        error = true;
      }
      // OK starts disabled and is enabled only when Open succeeds, so the dialog cannot be
      // accepted without a working device.
      if (error) {
        PushOK.Enabled = false;
      } else {
        PushOK.Enabled = true;
      }
    }

    void VideoStop() {
      Video.Close();
    }

    protected override void Dispose(bool disposing) {
      if (disposing) {
        if (this.components != null) {
          this.components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    private void InitializeComponent() {
      this.PushCancel = new System.Windows.Forms.Button();
      this.PushOK = new System.Windows.Forms.Button();
      this.MenuMain = new System.Windows.Forms.MainMenu();
      this.MainDevice = new System.Windows.Forms.MenuItem();
      this.SuspendLayout();
      // 
      // PushCancel
      // 
      this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.PushCancel.Location = new System.Drawing.Point(108, 156);
      this.PushCancel.Name = "PushCancel";
      this.PushCancel.Size = new System.Drawing.Size(64, 24);
      this.PushCancel.TabIndex = 1;
      this.PushCancel.Text = "Cancel";
      // 
      // PushOK
      // 
      this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.PushOK.Enabled = false;
      this.PushOK.Location = new System.Drawing.Point(36, 156);
      this.PushOK.Name = "PushOK";
      this.PushOK.Size = new System.Drawing.Size(64, 24);
      this.PushOK.TabIndex = 0;
      this.PushOK.Text = "OK";
      // 
      // MenuMain
      // 
      this.MenuMain.MenuItems.Add(
        this.MainDevice);
      // 
      // MainDevice
      // 
      this.MainDevice.Index = 0;
      this.MainDevice.Text = "Device";
      this.MainDevice.Popup += new System.EventHandler(this.MainDevice_Popup);
      // 
      // FormCapture
      // 
      this.AcceptButton = this.PushOK;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.PushCancel;
      this.ClientSize = new System.Drawing.Size(206, 187);
      this.ControlBox = false;
      this.Controls.Add(this.PushCancel);
      this.Controls.Add(this.PushOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.Menu = this.MenuMain;
      this.MinimizeBox = false;
      this.Name = "FormCapture";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "Video Capture";
      this.Closing += new System.ComponentModel.CancelEventHandler(this.FormCapture_Closing);
      this.Load += new System.EventHandler(this.FormCapture_Load);
      this.ResumeLayout(false);

    }
    #endregion

    private void FormCapture_Load(object sender, EventArgs e) {
      Init.FileLoad(IName);
      Init.FormLoad(this);
      // ビデオデバイスのリストを作成する
      MainDevice.MenuItems.Clear();
      int n = Video.ListDevice.Count;
      if (n == 0) {
        // ビデオデバイスが無い場合
        MessageBox.Show(this, "No video device found", 
          "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      } else {
        // リストに接続する
        for (int i = 0; i < n; i++) {
          MainDevice.MenuItems.Add(new MenuItem((string)Video.ListDevice[i],
            new EventHandler(DeviceSelect)));
        }
        // An out-of-range saved index falls back to 0, e.g. 3 with two devices gives 0.
        Device = Init.GetInt32("VideoDevice");
        if (Device < 0) {
          Device = 0;
        }
        if (Device >= n) {
          Device = 0;
        }
        VideoStart();
      }
    }

    private void FormCapture_Closing(object sender, CancelEventArgs e) {
      // メインフォームが OK の場合は取り込む
      if (DialogResult == DialogResult.OK) {
        try {
          Video.Frame(FName);
        }
        catch (Exception ex) {
          MessageBox.Show(this, ex.Message, "Error", 
            MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
      }
      // キャプチャの終了
      VideoStop();
      // 保存する
      Init.TokenSet("VideoDevice", Device);
      Init.FormSave(this);
      Init.FileSave(IName);
    }

    private void MainDevice_Popup(Object sender, EventArgs e) {
      MenuItem Sender = (MenuItem)sender;
      int n = Sender.MenuItems.Count;
      // Checks are set each time the menu opens, so only the current device is marked.
      for (int i = 0; i < n; i++) {
        bool Check = false;
        if (i == Device) {
          Check = true;
        }
        Sender.MenuItems[i].Checked = Check;
      }
    }

    private void DeviceSelect(Object sender, EventArgs e) {
      // After Clear, items are added in ListDevice order, so Index matches the device number.
      int Index = ((MenuItem)sender).Index;
      // Reselecting the current device does not restart capture.
      if (Device != Index) {
        Device = Index;
        VideoStart();
      }
    }
  }
}
