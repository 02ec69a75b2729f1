/*
 * Keeps undo and redo history for a Poligono and for an edited bitmap by writing snapshot files
 * into a temp folder. tempvr2 saves a snapshot after each change and also writes the piece to its
 * filevr2 file; undo and redo load a snapshot, put back filevr2 and save the piece again. In local
 * mode snapshots are numbered by cont_undo per globalid, while in global mode they sit under
 * stylepath\.tm with GUID names linked through the piece's prev, current and next fields.
 * azzeracontatore resets the counters and gives the piece a globalid where needed. Bitmap steps go
 * to tmpEditorBit files, saved by tempBitmapEditor and stepped back by undoBitmapeditor.
 */
using System;
using System.Collections.Generic;
using imgbck;
using piece;
using commonbmptrasf;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace mods
{
    public class gestioneStoriaModifiche
    {
        /// <summary>
        /// Folder for all snapshot files; in global mode azzeracontatore moves it to stylepath\.tm.
        /// </summary>
        string _pathtemp;
        /// <summary>
        /// Index of the current local snapshot; -1 after a reset, so the first tempvr2 writes index
        /// 0.
        /// </summary>
        int cont_undo;
        /// <summary>
        /// Number of the last bitmap file; 0 or less stands for the original image.
        /// </summary>
        int cont_undo_editor = -1;
        // The index before each saved bitmap step, so undo goes back past the files that a save skips.
        Stack<int> prec_undo_editor = new Stack<int>();
        bool _global;
        /// <summary>
        /// Counts saved 2D steps since the last reset.
        /// </summary>
        int maxundo = 0;
        string filetm;
        /// <summary>
        /// Its decimal separator is passed to every savep and load.
        /// </summary>
        NumberFormatInfo nfi;
        public gestioneStoriaModifiche(string pathtemp,bool global)
        {
            _global = global;
            nfi = CultureInfo.CurrentCulture.NumberFormat;
            _pathtemp = pathtemp;
            if (!Directory.Exists(_pathtemp))
            {
                Directory.CreateDirectory(_pathtemp);
            }
        }
        /// <summary>
        /// Global mode keeps an existing globalid so the snapshot names in .tm still match the
        /// piece; local mode always takes a new id, so numbered files from an earlier id are never
        /// read.
        /// </summary>
        public void azzeracontatore(ref Poligono pezzo,string stylepath)
        {
            if (_global)
            {
                _pathtemp = stylepath + "\\" + ".tm";
                if (!Directory.Exists(_pathtemp))
                {
                    Directory.CreateDirectory(_pathtemp);
                }
               
                if (pezzo.globalid == "")
                {
                    pezzo.globalid = Guid.NewGuid().ToString();
                }

            }
            else
            {
                pezzo.globalid = Guid.NewGuid().ToString();
            }
            cont_undo = -1;
            cont_undo_editor = -1;
            prec_undo_editor.Clear();
            maxundo = 0;
        }
        #region funzioni per modifica livello 2D
        /// <summary>
        /// Returns false and saves nothing when nome is null or blank. Example in local mode:
        /// cont_undo -1 becomes 0 and the snapshot is tmp&lt;globalid&gt;-0.
        /// </summary>
        public bool tempvr2(ref Poligono pezzo)
        {
            if (pezzo.nome == null)
                return false;
            if (pezzo.nome.Trim().Equals(""))
            {

                return false;
            }
            cont_undo++;
            filetm = "tmp" + pezzo.globalid + "-" + cont_undo.ToString();
            // In global mode the name is a fresh GUID, so cont_undo only counts steps.
            if (_global)
            {
                filetm = "tmp" + pezzo.globalid + "-"+ Guid.NewGuid().ToString();
            }
            else
            {
                // A new step after undo takes the place of the undone ones: its snapshot is written
                // anew and the next one is dropped, so redo ends here.
                File.Delete(_pathtemp + "\\" + filetm);
                File.Delete(_pathtemp + "\\tmp" + pezzo.globalid + "-" + (cont_undo + 1).ToString());
            }

            // In local mode the delete above makes this pass; in global mode the new GUID name has
            // no file yet.
            if (!File.Exists(_pathtemp + "\\" + filetm))
            {
                // Shifts the chain current to previous before saving, so undo can find the prior
                // snapshot by name; a new step has no next one, so redo ends here.
                pezzo.prevfiletimeMachine = pezzo.currentfiletimeMachine;
                pezzo.currentfiletimeMachine = filetm;
                pezzo.nextfiletimeMachine = "";
                pezzo.savep(_pathtemp + "\\" + filetm,nfi.NumberDecimalSeparator);

            }
            maxundo++;
            // The working file is written on every step as well as the snapshot.
            pezzo.savep(pezzo.filevr2, nfi.NumberDecimalSeparator);
            return true;
        }
        /// <summary>
        /// esegue l'undo 
        /// </summary>
        /// <returns>true se è stata ripristinata l'immagine precedente</returns>
        public bool undo(ref Poligono pezzo,ref bckimage bcki, string stylepath, int parametriTrasparenzaClipboard)
        {
        
            // load overwrites these values, so they are kept first; the selection is put back at
            // the end.
            bool ripristina = false;
            Dictionary<int, List<int>> puntiSelezionati = pezzo.getSelectedIndexPoints();
            string filevr2 = pezzo.filevr2;
            string linkedIMG = pezzo.linkedIMG;
            int cameraid = pezzo.CameraID;

            // Clamped at 0: after two saves cont_undo goes 1 to 0 and loads tmp-0, and a further
            // undo reloads tmp-0 again.
            cont_undo--;
            if(cont_undo<0)
                cont_undo = 0;
            if (_global == false)
            {
                if (File.Exists(_pathtemp + "\\tmp" + pezzo.globalid + "-" + cont_undo.ToString()))
                {

                    pezzo.load(_pathtemp + "\\tmp" + pezzo.globalid + "-" + cont_undo.ToString(),false,nfi);
                    // load replaces filevr2 with the path held in the snapshot; restoring it keeps
                    // saving to the working file.
                    pezzo.filevr2 = filevr2;
                    pezzo.savep(pezzo.filevr2, nfi.NumberDecimalSeparator);
                }
               
            }
            else//if(_global==false)
            {
                if (File.Exists(_pathtemp + "\\" + pezzo.prevfiletimeMachine))
                {
                    // Kept so the restored piece points forward to the step being left, which redo
                    // follows.
                    string current = pezzo.currentfiletimeMachine;
                    pezzo.load(_pathtemp + "\\" + pezzo.prevfiletimeMachine,false,nfi);
                    pezzo.nextfiletimeMachine = current;
                    pezzo.filevr2 = filevr2;
                    // After load the current name is the restored snapshot's own file, so this
                    // rewrites it with the new next link.
                    pezzo.savep(_pathtemp + "\\" + pezzo.currentfiletimeMachine, nfi.NumberDecimalSeparator);
                    pezzo.savep(pezzo.filevr2, nfi.NumberDecimalSeparator);

                }
                //parametri foto
                if ((linkedIMG != pezzo.linkedIMG) | (cameraid != pezzo.CameraID))
                {
                    if (MessageBox.Show("Vuoi recuperare la foto precedente?", "Ripristino immagine", MessageBoxButtons.YesNoCancel) == DialogResult.Yes)
                    {
                        // Choosing Yes drops the bitmap and every history counter; ripristina
                        // turns true only if the photo file exists.
                        bcki.Bmp_pezzo = null;
                        cont_undo = -1;
                        cont_undo_editor = -1;
                        prec_undo_editor.Clear();
                        maxundo = 0;
                        if (File.Exists(stylepath + "\\\\" + pezzo.linkedIMG))
                        {
                            bcki.changeimage(_pathtemp, stylepath + "\\\\" + pezzo.linkedIMG);
                            ripristina = true;
                        }
                    }

                }
            }
            // In both modes the image blocks and centre are rebuilt from the loaded piece before
            // the selection is reapplied.
            pezzo.setListImageBlockInside(stylepath, parametriTrasparenzaClipboard, _pathtemp);
            pezzo.setRelativeCenterblock();
            pezzo.setSelectedIndexPoints(puntiSelezionati);

         
            return ripristina;
        }
        /// <summary>
        /// Returns false when there is no later step: in local mode no file at cont_undo+1, in
        /// global mode no file for the next link.
        /// </summary>
        public bool redo(ref Poligono pezzo, ref bckimage bcki, string stylepath)
        {
            bool abilita = true;
            string filevr2 = pezzo.filevr2;
            string linkedIMG = pezzo.linkedIMG;
            int cameraid = pezzo.CameraID;
            
            if (_global == false)
            {
                if (File.Exists(_pathtemp + "\\tmp" + pezzo.globalid + "-" + (cont_undo + 1).ToString()))
                {

                    cont_undo++;
                    pezzo.load(_pathtemp + "\\tmp" + pezzo.globalid + "-" + cont_undo.ToString(),false,nfi);
                    pezzo.filevr2 = filevr2;
                    pezzo.savep(pezzo.filevr2, nfi.NumberDecimalSeparator);
                }
                else
                {
                    abilita = false;
                }
            }
            else//if(_global==false)
            {
                if (File.Exists(_pathtemp + "\\" + pezzo.nextfiletimeMachine))
                {
                    cont_undo++;
                    pezzo.load(_pathtemp + "\\" + pezzo.nextfiletimeMachine, false, nfi);
                    pezzo.filevr2 = filevr2;
                    pezzo.savep(pezzo.filevr2, nfi.NumberDecimalSeparator);
                }
                else
                {
                    abilita = false;
                }
                
            }
            //parametri foto
            if ((linkedIMG != pezzo.linkedIMG)||(cameraid != pezzo.CameraID))
            {
                if (MessageBox.Show("Vuoi recuperare la foto precedente?", "Ripristino immagine", MessageBoxButtons.YesNoCancel) == DialogResult.Yes)
                {
                    bcki.Bmp_pezzo = null;
                    cont_undo = -1;
                    cont_undo_editor = -1;
                    prec_undo_editor.Clear();
                    maxundo = 0;
                    if (File.Exists(stylepath + "\\\\" + pezzo.linkedIMG))
                    {
                        bcki.changeimage(_pathtemp, stylepath + "\\\\" + pezzo.linkedIMG);
                    }
                }

            }
            return abilita;
        }
        #endregion
        #region funzioni per modifica ultimo bitmap
        /// <summary>
        /// Pops the index held before the last save, or steps back by one when the stack is empty.
        /// Example: with tmpEditorBit1 left over, a save pushes 0 and writes file 2; undo pops 0
        /// and loads the original.
        /// </summary>
        public String undoBitmapeditor(ref bckimage bcki,string _localTempImgFilePath)
        {
            //ripristino versione precedente (bitmap)
            cont_undo_editor = prec_undo_editor.Count > 0 ? prec_undo_editor.Pop() : cont_undo_editor - 1;
            if (cont_undo_editor > 0)
            {
                string path = _pathtemp + "\\tmpEditorBit" + cont_undo_editor.ToString();
                // The bitmap is read through a FileStream opened for reading.
                bcki.Bmp_pezzo = new Bitmap(new FileStream(path, FileMode.Open, FileAccess.Read));
                return path;
            }
            else
            {
                // At 0 or below the original image is loaded and the counter is held at 0.
                bcki.Bmp_pezzo = new Bitmap(_localTempImgFilePath);
                cont_undo_editor = 0;
                return _localTempImgFilePath;

            }
            

        }
        public string tempBitmapEditor(ref bckimage bcki,string _localTempImgFilePath)
        {
            // The prior index is pushed first so undo can jump back over the numbers skipped
            // below.
            prec_undo_editor.Push(cont_undo_editor);
            cont_undo_editor++;
                string filename = _pathtemp + "\\tmpEditorBit" + cont_undo_editor.ToString();
                // Moves up to the first number with no file, so existing bitmap files are never
                // overwritten.
                do
                {
                    if(File.Exists(filename))
                    {
                        cont_undo_editor++;
                        filename = _pathtemp + "\\tmpEditorBit" + cont_undo_editor.ToString();
                    }
                } while (File.Exists(filename));
                try
                {
                    bmpgeotrasf.saveimageprocess(bcki.Bmp_pezzo, filename);
                    return filename;
                }
                catch (Exception)
                {
                    // On a failed save, undo pops the index just pushed and reloads the image
                    // before this step, returning its path.
                    return undoBitmapeditor(ref bcki,_localTempImgFilePath);
                }

        }
        #endregion
    }
}
