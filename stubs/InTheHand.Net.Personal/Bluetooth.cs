// Stands in for 32feet's InTheHand.Net.Personal (not served by NuGet): these machines have no Bluetooth radio,
// so BluetoothClient.Connect fails as it does on a machine without one, and the device picker is a form where the device is typed.
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using InTheHand.Net;
using InTheHand.Net.Sockets;

namespace InTheHand.Net
{
    public class BluetoothAddress
    {
        private readonly long address;

        public BluetoothAddress(long address)
        {
            this.address = address;
        }

        public static bool TryParse(string text, out BluetoothAddress result)
        {
            long value;
            string digits = (text ?? "").Replace(":", "").Replace("-", "").Trim();
            result = digits.Length == 12 && long.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value)
                ? new BluetoothAddress(value) : null;
            return result != null;
        }

        public override string ToString()
        {
            return address.ToString("X12", CultureInfo.InvariantCulture);
        }
    }

    public class BluetoothEndPoint
    {
        public BluetoothEndPoint(BluetoothAddress address, Guid service)
        {
            Address = address;
            Service = service;
        }

        public BluetoothAddress Address { get; private set; }
        public Guid Service { get; private set; }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        public static readonly Guid ObexFileTransfer = new Guid("00001106-0000-1000-8000-00805F9B34FB");
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        public BluetoothDeviceInfo(BluetoothAddress address, string name, bool authenticated)
        {
            DeviceAddress = address;
            DeviceName = name;
            Authenticated = authenticated;
        }

        public BluetoothAddress DeviceAddress { get; private set; }
        public string DeviceName { get; private set; }
        public bool Authenticated { get; private set; }
    }

    public class BluetoothClient : IDisposable
    {
        public void Connect(BluetoothEndPoint remoteEP)
        {
            throw new SocketException((int)SocketError.AddressFamilyNotSupported);
        }

        public Stream GetStream()
        {
            throw new InvalidOperationException("No Bluetooth radio: the client is not connected.");
        }

        public void Dispose()
        {
        }
    }
}

namespace InTheHand.Windows.Forms
{
    public class SelectBluetoothDeviceDialog : Form
    {
        private readonly TextBox txtName = new TextBox { Left = 110, Top = 12, Width = 180 };
        private readonly TextBox txtAddress = new TextBox { Left = 110, Top = 42, Width = 180 };
        private readonly CheckBox chkPaired = new CheckBox { Left = 110, Top = 72, Text = "Paired" };

        public SelectBluetoothDeviceDialog()
        {
            Text = "Select Bluetooth Device";
            ClientSize = new System.Drawing.Size(310, 140);
            var ok = new Button { Text = "OK", Left = 130, Top = 105, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", Left = 215, Top = 105, DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) =>
            {
                BluetoothAddress address;
                SelectedDevice = BluetoothAddress.TryParse(txtAddress.Text, out address)
                    ? new BluetoothDeviceInfo(address, txtName.Text, chkPaired.Checked) : null;
            };
            Controls.AddRange(new Control[] {
                new Label { Text = "Device name", Left = 10, Top = 15 }, txtName,
                new Label { Text = "Address", Left = 10, Top = 45 }, txtAddress, chkPaired, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public bool ShowAuthenticated { get; set; }
        public bool ShowRemembered { get; set; }
        public bool ShowUnknown { get; set; }
        public BluetoothDeviceInfo SelectedDevice { get; private set; }
    }
}
