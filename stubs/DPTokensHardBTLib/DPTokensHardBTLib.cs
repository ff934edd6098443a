// Stand-in for the DPTokensHardBTLib COM type library: the Bluetooth token provider. There is no
// COM here, so it is a .NET class. The devices are those in range of the radio (the Windows
// stand-in's BluetoothRadio); an enrolled device's address is the credential data of the Bluetooth
// token of the DPFPApi stand-in.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Windows.Devices.Bluetooth;

namespace DPTokensHardBT
{
    public interface IBtDeviceData
    {
        string Name { get; }
        string MacAddress { get; }
        /// <summary>1 classic, 2 low energy.</summary>
        int Type { get; }
        bool IsPaired { get; }
    }
}

namespace DPTokensHardBTLib
{
    using DPTokensHardBT;

    public interface IHardBtProvider
    {
        bool IsInstalled { get; }
        void Initialize2(uint operation);
        bool CheckEnrollment();
        IBtDeviceData[] Devices { get; }
        void Enroll(int parentWindow, IBtDeviceData device);
        void Unenroll(int parentWindow);
        void Authenticate(RenvaRa.IDPUserOperation userOperation);
    }

    [Guid("D678E91B-1FF2-4810-98F6-19B1F8CD10E6")]
    public class HardBTProvider : IHardBtProvider
    {
        private const int NotPaired = unchecked((int)0x80070490);
        private const ulong Bluetooth = 0x20;
        private static Guid bluetoothToken = new Guid("B4EF3639-E115-42C2-93FE-31A592D32C89");
        private RenvaRa.DPUserOperation operation;

        /// <summary>The provider is installed with this stand-in.</summary>
        public bool IsInstalled => true;

        public void Initialize2(uint operation)
        {
            this.operation = new RenvaRa.DPUserOperation();
            this.operation.Attach(operation, false);
        }

        /// <summary>Whether the operation's user has a Bluetooth device enrolled.</summary>
        public bool CheckEnrollment()
        {
            var user = Operation.UserName;
            return Check(DPFPTokenIsEnrolled(ref bluetoothToken, user.UserName, user.NameType)) == 0;
        }

        public IBtDeviceData[] Devices => BluetoothRadio.Devices.Select(d => (IBtDeviceData)new DeviceData(d)).ToArray();

        /// <summary>Enrolls a paired device in range for the operation's user.</summary>
        public void Enroll(int parentWindow, IBtDeviceData device)
        {
            var data = device as DeviceData;
            if (data == null)
                throw new ArgumentException("Not a device of this provider.", nameof(device));
            if (!data.IsPaired)
                throw new COMException("The device is not paired.", NotPaired);
            RenvaRa.TokenCall.Enroll(bluetoothToken, Operation.Operation, data.MacAddress);
        }

        public void Unenroll(int parentWindow)
        {
            RenvaRa.TokenDeletion.Delete(Operation, Bluetooth);
        }

        /// <summary>Verifies the user with the first paired device in range that is theirs.</summary>
        public void Authenticate(RenvaRa.IDPUserOperation userOperation)
        {
            if (userOperation == null)
                throw new ArgumentNullException(nameof(userOperation));
            var last = unchecked((int)0x8007052E);
            foreach (var device in BluetoothRadio.Devices.Where(d => d.IsPaired))
            {
                last = RenvaRa.TokenCall.Authenticate(bluetoothToken, userOperation.Operation, device.MacAddress, false);
                if (last >= 0)
                    return;
            }
            Marshal.ThrowExceptionForHR(last);
        }

        private RenvaRa.DPUserOperation Operation
        {
            get
            {
                if (operation == null)
                    throw new InvalidOperationException("Initialize2 was not called.");
                return operation;
            }
        }

        private static int Check(int hresult)
        {
            if (hresult < 0)
                Marshal.ThrowExceptionForHR(hresult);
            return hresult;
        }

        private sealed class DeviceData : IBtDeviceData
        {
            private readonly RadioDevice device;

            public DeviceData(RadioDevice device)
            {
                this.device = device;
            }

            public string Name => device.Name;
            public string MacAddress => device.MacAddress;
            public int Type => device.IsLowEnergy ? 2 : 1;
            public bool IsPaired => device.IsPaired;
        }

        [DllImport("DPFPApi.dll")] private static extern int DPFPTokenIsEnrolled(ref Guid tokenId, [MarshalAs(UnmanagedType.LPWStr)] string userName, uint nameType);
    }
}
