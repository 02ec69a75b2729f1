/*
 * Declares the scanner's WCF service contract: a connection test, document upload and download,
 * handing over scanned bitmaps or file paths, ending a scan and passing an argument string.
 */
using System.Collections.Generic;
using System.Drawing;
using System.ServiceModel;

namespace IDocumentLibraryService
{
    /// <summary>The scanner's WCF service (net.tcp), implemented by OpticalScanner and imagesScanLibraryService.</summary>
    [ServiceContract]
    public interface IimagesScansionService
    {
        [OperationContract]
        void UploadDocument();
        [OperationContract]
        void DownloadDocument();
        [OperationContract]
        bool testConnection();
        [OperationContract]
        List<Bitmap> sendScansioni();
        [OperationContract]
        bool endScansioni();
        [OperationContract]
        List<string> sendfilePathScansioni(List<string> listafs);
        [OperationContract]
        string sendArgsString(string args);
    }
}
