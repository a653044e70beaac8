using System;
using System.Data;
using System.Windows.Controls;
using System.Windows;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using Extensions;
using MyDashBoardNS;
using Brecham.Obex;
using InTheHand.Windows.Forms;
using System.Net.Sockets;
using System.IO;
using Microsoft.Windows.Controls;

namespace Dashboard
{
    public partial class MobileConfigurations : Window
    {
        /// <summary>
        /// Set together with session in Connect and disposed together when another device is
        /// chosen.
        /// </summary>
        private BluetoothClient client;
        private ObexClientSession session;
        private BluetoothDeviceInfo selecteddevice;

        public MobileConfigurations()
        {
            InitializeComponent();
        }

        private void Connect()
        {
            using (var dlg = new SelectBluetoothDeviceDialog())
            {
                dlg.ShowAuthenticated = true;
                dlg.ShowRemembered = true;
                dlg.ShowUnknown = true; 
                
                // Connection is attempted only when the Windows Forms device picker returns OK;
                // any other result leaves the current device, client and session as they were.
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // An OK result can still carry no selected device.
                    if (dlg.SelectedDevice == null)
                    {
                        txtStatus.Text = "No device selected";
                        lblDeviceName.Content = "";
                        return;
                    }
                    else
                    {
                        // Session is assigned only after client has connected, so a non-null
                        // session means client is set too. The session is disposed before the
                        // client whose stream it uses.
                        if (session != null)
                        {   //New device to be connected
                            session.Dispose();
                            client.Dispose();
                        }

                        selecteddevice = dlg.SelectedDevice;
                    }

                    // The OBEX session below runs over the device's OBEX file transfer service.
                    var endPoint = new BluetoothEndPoint(selecteddevice.DeviceAddress,BluetoothService.ObexFileTransfer);
                    client = new BluetoothClient();
                    try
                    {
                        client.Connect(endPoint);

                        var stream = client.GetStream();
                        session = new ObexClientSession(stream, 65535);
                        session.Connect(ObexConstant.Target.FolderBrowsing);

                        // Clears any error message left by an earlier failed attempt.
                        txtStatus.Text = "";
                    }
                    catch (SocketException ex)
                    {
                        // Each handled failure shows its message and returns before the "Connected
                        // to" label is set.
                        ExceptionHandler(ex, false);
                        return;
                    }
                    catch (ObjectDisposedException ex)
                    {
                        ExceptionHandler(ex, false);
                        return;
                    }
                    catch (IOException ex)
                    {
                        ExceptionHandler(ex, false);
                        return;
                    }

                    // Reached only after a successful connect and OBEX session setup.
                    lblDeviceName.Content="Connected to: "+ selecteddevice.DeviceName;
                }
            }
        }

        private void CancelAction()
        {
            Close();
        } 

        private void ExceptionHandler(Exception ex, bool setControlState)
        {
            txtStatus.Text = "Connection failed. Error message: "+ex.Message;
            lblDeviceName.Content = "";
        }

        private void DisableControls()
        {
            btnActionCtrls1.IsEnabled=false;
            btnSelectDevice.IsEnabled = false;
        }

        private void EnableControls()
        {
            btnActionCtrls1.IsEnabled = true;
            btnSelectDevice.IsEnabled = true;
        }

        private void SaveDeviceDetails()
        {
            try
            {
                // Only authenticated (paired) devices are saved. Any other device gets a message
                // asking the user to pair it first.
                if (this.selecteddevice != null && this.selecteddevice.Authenticated)
                {   //Save the Device
                    MobileComDetails deviceDetails = new MobileComDetails();
                    deviceDetails.DeviceAddress = this.selecteddevice.DeviceAddress.ToString();
                    deviceDetails.DeviceName = this.selecteddevice.DeviceName;

                    MobileComDetailsM mcdm = new MobileComDetailsM();
                    if (mcdm.SaveDeviceDetails(deviceDetails))
                    {   //Device details saved
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Device " + this.selecteddevice?.DeviceName + " is not authenticated or paired.\r\nPlease Pair the device with your system and set as authorized (if any) for further synchronization");
                }
            }
            catch (Exception ex)
            {
                // Failures while saving are logged and not shown to the user.
                Logger.Log(ex.ToString());
            }            
        }

        private void Okay_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ShowIndicator("Saving Device Details");
            this.SaveDeviceDetails();            
            this.HideIndicator();
        }

        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CancelAction();
        }

        private void SelectDevice_Click(object sender, System.Windows.RoutedEventArgs e)
        {
           // Connect runs synchronously on the UI thread between showing and hiding the indicator.
           this.ShowIndicator("Connecting to the Device");
           this.Connect();
           this.HideIndicator();
        }

        private void ShowIndicator(string Msg)
        {
            // The XAML starts the indicator Collapsed, so it must be made visible as well as set
            // busy.
            this.BusyIndicator.Visibility = Visibility.Visible;
            this.BusyIndicator.IsBusy = true;
            this.BusyIndicator.BusyContent = Msg;
        }

        private void HideIndicator()
        {
            this.BusyIndicator.Visibility = Visibility.Collapsed;
            this.BusyIndicator.IsBusy = false;
        }
    }
}
