/*
 * Wraps two camera-control libraries behind one object: a controller held in cc for devices tagged
 * "nikon" and a CameraControlMain in ccm for devices tagged "canon". scanForDevice merges both
 * libraries' device lists into one list of name, brand and per-library index, and
 * setSelectedDevice maps a position in that merged list back to the library that owns it. Capture,
 * liveview and focus calls go straight to cc. When the object is built with the string
 * constructor, photos that cc reports are copied to Filetemp and announced through fotoTrasferita.
 * It also starts and kills a helper executable in the application folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

using System.Threading;
using CameraControl.Devices.Classes;
using System.Diagnostics;


/// <summary>
/// Carries one status text to fotoTrasferita subscribers: either a success message or an error
/// message ending with the exception text.
/// </summary>
public class fotoTrasferitaEventArgs : EventArgs
{
    string comunicazione;
    public fotoTrasferitaEventArgs(string s) => comunicazione = s;
    public string Comunicazione { get => comunicazione; set => comunicazione = value; }
}
    public class camDevice { 

    string _filename;
    reflexControlnk.CAmeraControlNK cc;
    CameraControl.CameraControlMain ccm;

    List<string> _connectedDevice;
    public delegate void fotoTrasferitaEventHandler(object sender, fotoTrasferitaEventArgs a);
    public event fotoTrasferitaEventHandler fotoTrasferita;
    /// <summary>
    /// Copying the delegate into a local first means a handler removed on another thread between
    /// the null check and the call cannot cause a null invocation.
    /// </summary>
    public void OnFotoTrasferita(fotoTrasferitaEventArgs e)
    {
        fotoTrasferitaEventHandler handler = fotoTrasferita;
        if (handler != null)
        {
            handler(this, e);
        }
    }
    /// <summary>
    /// Builds a new list of names in the current order of devices on every read, so changing the
    /// returned list never changes devices; it is empty when devices is null.
    /// </summary>
    public List<string> ConnectedDevice
    {
        get
        {
            List<string> connectedDevice = new List<string>();
            if (devices != null)
            {
                foreach (Tuple<string, string, int> item in devices)
                {
                    connectedDevice.Add(item.Item1);
                }
            }
            return connectedDevice;
        }
    }

    /// <summary>
    /// Item1 is the device name, Item2 the brand tag and Item3 the index inside that library's own
    /// list. For example, two nikon bodies and one canon give (n0,"nikon",0), (n1,"nikon",1),
    /// (c0,"canon",0).
    /// </summary>
    List<Tuple<string, string, int>> devices;

    string _filetemp;

    string _selectDevice;
    int _selectIDDevice;
    byte _focusMode;

    /// <summary>
    /// Rebuilds devices from scratch with the nikon entries first and then the canon ones.
    /// </summary>
    private void scanForDevice(bool supportWia, bool reverseList)
    {
        devices = new List<Tuple<string, string, int>>();
        List<string> nikonDevice = cc.getConnectDevices(supportWia, false);
        for (int i = 0; i < nikonDevice.Count; i++)
        {
            devices.Add(new Tuple<string, string, int>(nikonDevice[i], "nikon", i));
        }

        List<string> canonDevice = ccm.ConnectedDevice;
        for (int i = 0; i < canonDevice.Count; i++)
        {
            devices.Add(new Tuple<string, string, int>(canonDevice[i], "canon", i));
        }
        if (reverseList)
        {
            // Reversing moves whole tuples, so Item3 still holds each library's own index. The
            // example above becomes c0, n1, n0, and position 0 now selects canon index 0.
            devices.Reverse();
        }

    }

    public camDevice(bool supportWia, bool reverseList)
    {
        _connectedDevice = new List<string>();
        devices = new List<Tuple<string, string, int>>();
        cc = new reflexControlnk.CAmeraControlNK();
        ccm = new CameraControl.CameraControlMain("", 1, 0, false, false, 30000, 6100, 4100);
        scanForDevice(supportWia, reverseList);
    }

    /// <summary>
    /// Only cc is created here and Cc_PhotoCaptured is subscribed; devices and ccm stay null, so
    /// setSelectedDevice returns false and Dispose skips ccm.
    /// </summary>
    public camDevice(string selectDevice)
    {
        cc = new reflexControlnk.CAmeraControlNK();
        cc.PhotoCaptured += new CameraControl.Devices.Classes.PhotoCapturedEventHandler(Cc_PhotoCaptured);

    }

    public string Filetemp { get => _filetemp; set => _filetemp = value; }
    public string SelectDevice { get => _selectDevice; set => _selectDevice = value; }
    public byte FocusModex { get => _focusMode; set => _focusMode = value; }
    public string Filename { get => _filename; set => _filename = value; }
    public reflexControlnk.CAmeraControlNK Cc { get => cc; set => cc = value; }
    public int SelectIDDevice { get => _selectIDDevice; set => _selectIDDevice = value; }
    public List<Tuple<string, string, int>> Devices { get => devices; set => devices = value; }

    public int capture(bool setParamOnDevice, ref string errorMessage)
    {

        // _focusMode and _selectIDDevice are used as they stand, so FocusModex and
        // setSelectedDevice should be set first; cc's integer result is returned unchanged.
        int i = cc.Capture(_focusMode, setParamOnDevice, _selectIDDevice, ref errorMessage);

        Console.WriteLine("capture result = " + i);
        return i;
    }

    private void Cc_PhotoCaptured(object sender, PhotoCapturedEventArgs eventArgs)
    {
        if (eventArgs == null) return;

        try
        {
            string filename = Filetemp;
            // Filetemp must be a full file path; its directory is created when it is missing.
            if (!Directory.Exists(Path.GetDirectoryName(filename)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
            }
            eventArgs.CameraDevice.TransferFile(eventArgs.Handle, filename);
            // IsBusy is cleared on both the success path and the failure path, and subscribers get
            // a message either way.
            eventArgs.CameraDevice.IsBusy = false;
            
            OnFotoTrasferita(new fotoTrasferitaEventArgs("foto trasferita"));
            Console.Write("foto trasferita");


        }
        catch (Exception exception)
        {
            eventArgs.CameraDevice.IsBusy = false;
            
            OnFotoTrasferita(new fotoTrasferitaEventArgs("Error download photo from camera:\n" + exception.Message));
            Console.Write("Error download photo from camera:\n" + exception.Message);
        }
    }

    private void PhotoCaptured(object o)
    {
        PhotoCapturedEventArgs eventArgs = o as PhotoCapturedEventArgs;
        if (eventArgs == null) return;
        try
        {
            string filename = Filetemp;
            if (!Directory.Exists(Path.GetDirectoryName(filename)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
            }
            eventArgs.CameraDevice.TransferFile(eventArgs.Handle, filename);
            eventArgs.CameraDevice.IsBusy = false;

        }
        catch (Exception)
        {
            eventArgs.CameraDevice.IsBusy = false;
        }
    }

    public void getConnectDevice(bool supportWia, bool reverseList)
    {
        // Only asks cc to enumerate devices and discards the list; devices is not rebuilt, which
        // is what initDevices does.
        cc.getConnectDevices(supportWia, reverseList);
    }

    public bool setSelectedDevice(int idDevice, string selectDeviceName, bool supportWia, bool reverseList)
    {

        // idDevice is a position in the merged devices list, not a library index. The name passed
        // in is kept unless that position exists in devices.
        _selectIDDevice = idDevice;
        _selectDevice = selectDeviceName;
        int index = _selectIDDevice;
        if (devices == null) return false;
        if (devices.Count > 0)
        {
            if (index >= 0 && index < devices.Count)
                _selectDevice = devices[index].Item1;
        }
        else
        {
            // A rescan happens only when the list is empty, so devices that appear later are seen
            // only through initDevices.
            scanForDevice(supportWia, reverseList);
            if (index >= 0 && index < devices.Count)
                _selectDevice = devices[index].Item1;
        }

        // With three devices, an index of 3 returns false here before any camera is connected.
        if (index > devices.Count - 1) return false;

        // An index of -1 skips connecting but still returns true when the list is not empty.
        if (index != -1 && devices.Count > 0)
        {
            if (devices[index].Item2 == "nikon")
            {
                // Item3 indexes cc.ConnectedDevices, which must still be in the same order as when
                // scanForDevice ran, or a different camera is connected.
                cc.NewCameraConnected(cc.ConnectedDevices[devices[index].Item3]);

            }
            if (devices[index].Item2 == "canon")
            {
                // ccm takes the canon index taken from Item3, not the merged position.
                ccm.setSelectCamera(devices[index].Item3);
            }
        }
        if (devices.Count == 0) return false;
        return true;
    }

    public void initDevices(bool supportWia, bool reverseList)
    {
        scanForDevice(supportWia, reverseList);
    }

    public void setParametriOnDevice(int iddevice, byte focusMode, int compressioneImg)
    {
        // When cc is not connected, the call does nothing and reports nothing.
        if (cc.isConnect)
        {
            cc.setDeviceParam(iddevice,focusMode, compressioneImg);
        }

    }

    public void Dispose()
    {
        
        // ccm is null for instances built with the string constructor.
        if(ccm != null)
            ccm.dispose();
        
        cc.Dispose();
    }

    public void startLiveviewf()
    {
        cc.startLiveviewf();
    }
    public void setStepFocusValue(int stepValue)
    {
        cc.setFocusStepValue(stepValue);
    }

    public Bitmap imageFromLiveview(ref System.Drawing.Size RealImageSize, ref Rectangle focusFrame)
    {
        // cc fills RealImageSize and focusFrame through the ref arguments alongside the returned
        // frame.
        return cc.imageFromLiveview(ref RealImageSize, ref focusFrame);
    }

    public void stopLiveviewf() { 

        cc.stopLiveviewf();
    }

    public int startApp(string args)
    {
        Process app = new Process();
        // The executable is expected next to the running application; args are passed through
        // verbatim.
        app.StartInfo = new ProcessStartInfo(Application.StartupPath + "\\reflexControlAppValleLix.exe");
        app.StartInfo.Arguments = args;
        app.StartInfo.UseShellExecute = false;
        app.Start();
        // The returned process id is the only handle the caller keeps; killApp finds processes by
        // name instead.
        return app.Id;
    }

    public void killApp()
    {
        // Found through Win32_Process: Mono names other mono processes after the runtime (mono-sgen).
        Process[] p = new System.Management.ManagementClass("Win32_Process").GetInstances().Cast<System.Management.ManagementObject>().Where(o => o["Name"].Equals("reflexControlAppValleLix.exe")).Select(o => Process.GetProcessById((int)(uint)o["ProcessId"])).ToArray();
        // Processes are killed from last to first, and a failed Kill on one process is ignored so
        // the rest are still tried.
        if (p.Length < 1) return;
        int i = p.Length - 1;
        while (i > -1)
        {
            try
            {
                p[i].Kill();
            }
            catch
            {
            }
            i -= 1;
        }
        // Pauses 100 ms after the kill requests before returning.
        Thread.Sleep(100);
    }
}
