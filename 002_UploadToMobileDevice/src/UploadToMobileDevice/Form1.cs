/*
 * Window that uploads a chosen folder to a connected device. The constructor takes the source path
 * and mode from the command line, subscribes to MobileDeviceManager events, and starts discovery;
 * those events arrive off the UI thread and go through ExecuteOnUIThread. An upload runs
 * MobileDevice.CopyToDevice in a pool task, progress callbacks update the label and bar, and a
 * UI-thread continuation reports the outcome. _canceled and SelectedDevice are shared by these
 * handlers.
 */
using Microsoft.Win32;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace UploadToMobileDevice
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// True when fewer than two arguments follow the program path; otherwise uploads start by
        /// themselves and a successful copy exits the application.
        /// </summary>
        bool standaloneMode;

        /// <summary>
        /// Sets the UI culture from the registry language id, default 1033, before any window is
        /// built. A missing key or an unparsable value throws, the exception is swallowed, and the
        /// default culture stays.
        /// </summary>
        static Form1()
        {
            try
            {
                // Set the correct culture (according to the registry language id)
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Skyline\TerraExplorer Globals"))
                {
                    int langID = int.Parse(key.GetValue("LanguageId", "1033").ToString());
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(langID);
                }
            }
            catch { }
        }
        private MobileDevice SelectedDevice { get; set; }
        public Form1()
        {
            InitializeComponent();
            
            var args = Environment.GetCommandLineArgs();
            if (args.Length >= 2)
                txtSourcePath.Text = args[1];
            standaloneMode = args.Length < 3;

            // Devices are listed by ToString, which is their DeviceName. In automatic mode the
            // click is queued from a pool thread whose Invoke waits until this handler returns, so
            // the upload starts as its own UI call.
            MobileDeviceManager.Connected += device =>
                ExecuteOnUIThread(() =>
                    {
                        comboDevices.Items.Add(device);
                        comboDevices.SelectedItem = device;
                        btnUpload.Enabled = true;
                        if (!standaloneMode)
                            ThreadPool.QueueUserWorkItem(_ => ExecuteOnUIThread(() => btnUpload.PerformClick()));
                    });

            MobileDeviceManager.Disconnected += device =>
                ExecuteOnUIThread(() =>
                    {
                        // Remove matches through MobileDevice.Equals on DeviceId, so an iOS
                        // disconnect, which arrives as a new wrapper, still finds its entry.
                        comboDevices.Items.Remove(device);
                        btnUpload.Enabled = comboDevices.Items.Count > 0;
                        panelInput.Enabled = true;
                        panelProgress.Visible = false;
                    });

            MobileDeviceManager.Connect();
        }

        void ExecuteOnUIThread(Action action)
        {
            // Invoke blocks the caller until the action has run on the UI thread.
            Invoke(new MethodInvoker(action));
        }

        private void btnSelectFolder_Click(object sender, EventArgs e)
        {
            using (var fbd = new FolderBrowserDialog() { ShowNewFolderButton = false })
            {
                fbd.SelectedPath = txtSourcePath.Text;
                var result = fbd.ShowDialog(this);
                if (result == DialogResult.OK)
                {
                    txtSourcePath.Text = fbd.SelectedPath;
                }
            }
        }

        private void btnUpload_Click(object sender, EventArgs e)
        {
            _canceled = false;
            SelectedDevice = comboDevices.SelectedItem as MobileDevice;
            if (SelectedDevice == null || string.IsNullOrEmpty(txtSourcePath.Text))
                return;

            string sourceDirectory = string.Empty;
            try
            {
                // Only the folder name is kept, as the kit name checked on the device; a malformed
                // path ends the click with an error box.
                sourceDirectory = new System.IO.DirectoryInfo(txtSourcePath.Text).Name;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (standaloneMode && SelectedDevice.HasBasicKit(sourceDirectory))
            {
                if (MessageBox.Show(Properties.Resources.OfflineKitExists, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    return;
            }

            panelInput.Enabled = false;
            // Handlers are attached before CopyToDevice raises InitProgress. Running off the UI
            // thread keeps the window responsive during the copy.
            Task copyTask = Task.Factory.StartNew(() =>
            {
                SelectedDevice.CopyProgress += OnCopyProgress;
                SelectedDevice.InitProgress += OnInitProgress;
                SelectedDevice.CopyToDevice(txtSourcePath.Text);
            });
            // Runs on the UI context captured from this click. A fault shows the innermost
            // message, such as CopyToDevice's failure-log notice; a cancel shows nothing.
            copyTask.ContinueWith(t =>
            {
                SelectedDevice.CopyProgress -= OnCopyProgress;
                SelectedDevice.InitProgress -= OnInitProgress;
                SelectedDevice = null;
                if (t.IsFaulted)
                    MessageBox.Show(t.Exception.Flatten().GetBaseException().Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else if (!_canceled)
                {
                    if (standaloneMode)
                        MessageBox.Show(Properties.Resources.Finished);
                    else
                        Application.Exit();
                }

                panelInput.Enabled = true;
                panelProgress.Visible = false;
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        long _totalBytes = 0;
        long _copiedBytes = 0;

        void OnCopyProgress(long bytesCopied)
        {
            ExecuteOnUIThread(() =>
            {
                // bytesCopied is an increment, so it is summed; OnInitProgress resets the sum for
                // each upload.
                _copiedBytes += bytesCopied;
                lblProgress.Text = string.Format(Properties.Resources.CopyProgress, _copiedBytes, _totalBytes, SelectedDevice.TargetFolder);
                // Percentage of bytes done: 3 MB of 12 MB gives 25. A kit of empty files stays at 0.
                if (_totalBytes > 0)
                    progressBar.Value = (int)((_copiedBytes * 100) / _totalBytes);
            });
        }

        void OnInitProgress(long totalBytes)
        {
            ExecuteOnUIThread(() =>
            {
                _copiedBytes = 0;
                _totalBytes = totalBytes;

                panelProgress.Visible = true;
                lblProgress.Text = string.Format(Properties.Resources.CopyProgress, _copiedBytes, _totalBytes, SelectedDevice.TargetFolder);
                progressBar.Value = 0;
            });
        }

        bool _canceled = false;
        /// <summary>
        /// Suppresses the success message in the continuation; CopyToDevice then stops before its
        /// next file.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            _canceled = true;
            SelectedDevice.RequestCancelCopy();
        }
    }
}
