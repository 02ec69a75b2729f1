using System.Collections.Generic;
using System.Drawing;
using CameraControl.Devices;
using CameraControl.Devices.Classes;

namespace reflexControlnk
{
    /// <summary>
    /// The controller of the Nikon cameras: lists them, connects one, takes photos (they arrive
    /// through PhotoCaptured), sets focus mode and compression, live view and focus steps.
    /// </summary>
    public class CAmeraControlNK
    {
        CameraDeviceManager deviceManager = new CameraDeviceManager();
        CameraDevice fotocamera;
        public List<CameraDevice> ConnectedDevices = new List<CameraDevice>();
        public bool isConnect;
        public event PhotoCapturedEventHandler PhotoCaptured;

        /// <summary>The names of the Nikon cameras, in the order of ConnectedDevices.</summary>
        public List<string> getConnectDevices(bool supportWia, bool reverseList)
        {
            deviceManager.ConnectToCamera();
            ConnectedDevices = deviceManager.ConnectedDevices.FindAll(d => d.DeviceName.StartsWith("Nikon"));
            if (reverseList) ConnectedDevices.Reverse();
            return ConnectedDevices.ConvertAll(d => d.DeviceName);
        }

        public void NewCameraConnected(CameraDevice device)
        {
            if (fotocamera != null) fotocamera.PhotoCaptured -= fotocamera_PhotoCaptured;
            fotocamera = device;
            fotocamera.PhotoCaptured += fotocamera_PhotoCaptured;
            isConnect = true;
        }

        void fotocamera_PhotoCaptured(object sender, PhotoCapturedEventArgs eventArgs)
        {
            PhotoCaptured?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Asks the connected camera (else camera idDevice of the list) for a photo: 0 when asked,
        /// -1 when there is no such camera, -2 while the camera is busy with the last photo.
        /// </summary>
        public int Capture(byte focusMode, bool setParamOnDevice, int idDevice, ref string errorMessage)
        {
            if (!isConnect)
            {
                if (ConnectedDevices.Count == 0) getConnectDevices(false, false);
                if (idDevice < 0 || idDevice >= ConnectedDevices.Count)
                {
                    errorMessage = "nessuna fotocamera Nikon collegata";
                    return -1;
                }
                NewCameraConnected(ConnectedDevices[idDevice]);
            }
            if (fotocamera.IsBusy)
            {
                errorMessage = "fotocamera occupata";
                return -2;
            }
            if (setParamOnDevice) fotocamera.FocusMode = focusMode;
            fotocamera.IsBusy = true;
            fotocamera.CapturePhoto();
            return 0;
        }

        public void setDeviceParam(int iddevice, byte focusMode, int compressioneImg)
        {
            fotocamera.FocusMode = focusMode;
            fotocamera.CompressionSetting = compressioneImg;
        }

        public void startLiveviewf() { fotocamera.StartLiveView(); }
        public void stopLiveviewf() { fotocamera.StopLiveView(); }
        public void setFocusStepValue(int stepValue) { fotocamera.Focus(stepValue); }

        /// <summary>The live view frame (null out of live view); RealImageSize gets the photo's size
        /// and focusFrame the focus area in its pixels.</summary>
        public Bitmap imageFromLiveview(ref Size RealImageSize, ref Rectangle focusFrame)
        {
            LiveViewData d = fotocamera.GetLiveViewImage();
            if (d == null) return null;
            RealImageSize = new Size(d.ImageWidth, d.ImageHeight);
            focusFrame = new Rectangle(d.FocusX - d.FocusFrameXSize / 2, d.FocusY - d.FocusFrameYSize / 2, d.FocusFrameXSize, d.FocusFrameYSize);
            return d.Image;
        }

        public void Dispose()
        {
            if (fotocamera != null) fotocamera.PhotoCaptured -= fotocamera_PhotoCaptured;
            fotocamera = null;
            isConnect = false;
        }
    }
}
