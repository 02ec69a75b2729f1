/*
 * Implements IimagesScansionService as a receiver of file path lists: sendfilePathScansioni copies
 * the incoming list into Lfs, raises _messageSentREsult with result 0 and returns the copy. The
 * connection and exchange members only return fixed values, and sendArgsString, implemented
 * explicitly, throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using IDocumentLibraryService;
using System.Drawing;
using System.ServiceModel;

namespace largformsca
{
    public class imagesScanLibraryService : IimagesScansionService
    {
        #region semplicescambio
        public List<string> Lfs { get => lfs; set => lfs = value; }
        public void UploadDocument()
    {
    }

    public void DownloadDocument()
    {
    }
#endregion semplicescambio
    #region statoconnesione
    public bool testConnection()
    {
        return true;
    }
    #endregion
    #region messaggiservercsca
    public List<Bitmap> sendScansioni()
    {
        return new List<Bitmap>();
    }
    public bool endScansioni()
    {
        return true;
    }

    List<string> lfs;
    public List<string> sendfilePathScansioni(List<string> listafs)
    {
        // Keeping a copy means later changes to the argument list do not reach Lfs; subscribers
        // run before the reply is returned.
        lfs = new List<string>();
        lfs.AddRange(listafs);
        ONmessageSentREsult(new messageSentREsultArgs(0));

        return lfs;
    }
    
      public event messageSentREsultHandler _messageSentREsult;
    public delegate void messageSentREsultHandler(object sender, messageSentREsultArgs a);

    public void ONmessageSentREsult(messageSentREsultArgs e)
    {
        messageSentREsultHandler handler = _messageSentREsult;

        if (handler != null)
        {
            handler(this, e);
        }
    }
    #endregion messaggiservercsca

        string IimagesScansionService.sendArgsString(string args)
        {
            throw new NotSupportedException();
        }
    }


}
