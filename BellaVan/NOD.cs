/*
 * Reads and writes sub-dictionaries and Xrecords held in the Named Objects Dictionary (NOD) of the
 * active AutoCAD drawing, and opens a dialog for browsing them. Each public writer locks the
 * document, makes sure the sub-dictionary exists through CheckorCreateAppDictionary, and opens it
 * in a transaction. It then calls ListaOsovina to get the current entry keys before it adds,
 * overwrites, renames or removes an entry. ListaOsovina starts its own transaction while the
 * caller's is still open, and it also creates the sub-dictionary if it is missing. writeXRecord
 * asks the user before overwriting and hands the overwrite to updateXRecord, while getXRecord
 * returns the stored buffer or null.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using AcApplication = Autodesk.AutoCAD.ApplicationServices.Application;
using System.Windows.Forms;

namespace BellaVan
{
    public static class NOD
    {
        /// <summary>
        /// Registers the CECSEXPLORER command, which opens the dialog with no preset dictionary and
        /// waits until the user closes it.
        /// </summary>
        [CommandMethod("CECSEXPLORER")]
        public static void DictmanagerDlg()
        {
            DictManager dlg = new DictManager();
            AcApplication.ShowModalDialog(dlg);
        }

        /// <summary>
        /// Opens the dialog on dictionary dict with the values tvs and textBox1 prefilled with
        /// name, then returns the dialog's NAME after it closes. The DialogResult is not passed
        /// back, so callers that need to tell OK from Cancel use the overload below.
        /// </summary>
        public static string DictManager(string dict, string name, TypedValue[] tvs)
        {
            DictManager dlg = new DictManager(dict, tvs);
            dlg.textBox1.Text = name;
            DialogResult RESULT = AcApplication.ShowModalDialog(dlg);
            return dlg.NAME;
        }
        /// <summary>
        /// Same dialog, but the button result is returned and NAME comes back through result.
        /// </summary>
        public static DialogResult DictManager(string dict, string name, TypedValue[] tvs, out string result)
        {
            DictManager dlg = new DictManager(dict, tvs);
            dlg.textBox1.Text = name;
            DialogResult RESULT = AcApplication.ShowModalDialog(dlg);
            result = dlg.NAME;
            return RESULT;
        }

        /// <summary>
        /// Opens the active document's NOD for read inside a transaction that ends at the close of
        /// the using block without a commit.
        /// </summary>
        private static DBDictionary GetNOD()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            DBDictionary nod;

            using (Transaction Tx = doc.TransactionManager.StartTransaction())
            {
                // open NOD for read
                nod = (DBDictionary)Tx.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
            }
            return nod;
        }


        /// <summary>
        /// Scans every NOD entry and compares keys with a case-sensitive string equality. If no key
        /// matches, the default-constructed entry from the line below is returned instead of null.
        /// </summary>
        private static DBDictionaryEntry GetNODDict(string dict)
        {
            DBDictionary nod = GetNOD();
            DBDictionaryEntry test = new DBDictionaryEntry();

            foreach (DBDictionaryEntry dde in nod)
            {
                if (dde.Key.ToString() == dict)
                    test = dde;
            }

            return test;
        }

       

        /// <summary>
        /// Works on HostApplicationServices.WorkingDatabase rather than the active document and
        /// takes no document lock. It adds an empty sub-dictionary under dict only when that key is
        /// absent. Every path that completes returns true, whether the entry was created or already
        /// there.
        /// </summary>
        public static bool dictAdd(string dict)
        {
            using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                   
            {
                //get Named Object Dictionary.
                DBDictionary dbDict = acTrans.GetObject(HostApplicationServices.WorkingDatabase.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;

                // The new dictionary is built before the existence check. When the key already
                // exists it never joins the database, so it is disposed in the else branch rather
                // than left to the transaction.
                DBDictionary newDict = new DBDictionary();

                if (!dbDict.Contains(dict))
                {
                    dbDict.SetAt(dict, newDict);
                    acTrans.AddNewlyCreatedDBObject(newDict, true);
                }
                else
                {
                    newDict.Dispose();
                }

                //commit DB.
                acTrans.Commit();
            }
            return true;
        }


        /// <summary>
        /// Returns the entry keys of sub-dictionary name in dictionary order. If the sub-dictionary
        /// is missing, it creates an empty one and returns an empty list, so even a lookup can
        /// modify the drawing. The writers below call this while their own transaction is open,
        /// which makes this a nested transaction that commits on its own.
        /// </summary>
        public static List<string> ListaOsovina(string name)
        {
            List<string> a = new List<string>();

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The NOD is opened for write below, which needs the document locked when the call
            // comes from outside a command, such as from a dialog.
            var lck = doc.LockDocument();
            Database db = doc.Database;

            DBDictionary nod;
            using (Transaction Tx = doc.TransactionManager.StartTransaction())
            {
                // open NOD for write
                nod = (DBDictionary)Tx.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                // check if dictionary exists
                if (!nod.Contains(name))
                {
                    // create new dictionary to hold XRECORDs
                    DBDictionary NamedDict = new DBDictionary();
                    nod.SetAt(name, NamedDict);
                    Tx.AddNewlyCreatedDBObject(NamedDict, true);
                }
                else
                {

                    DBDictionary dict = (DBDictionary)Tx.GetObject(nod.GetAt(name), OpenMode.ForRead);

                    foreach (DBDictionaryEntry entry in dict)
                    {
                        a.Add(entry.Key);
                    }
                }
                Tx.Commit();
            }
            lck.Dispose();
            return a;
        }
        
        /// <summary>
        /// Idempotent: it creates the sub-dictionary only if the key is absent. The writers call it
        /// first so that nod.GetAt(dictKey) later finds the key instead of throwing.
        /// </summary>
        public static void CheckorCreateAppDictionary(string name)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var lck = doc.LockDocument();
            Database db = doc.Database;

            DBDictionary nod;
            using (Transaction Tx = doc.TransactionManager.StartTransaction())
            {
                // open NOD for write
                nod = (DBDictionary)Tx.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                // check if dictionary exists
                if (!nod.Contains(name))
                {
                    // create new dictionary to hold XRECORDs
                    DBDictionary NamedDict = new DBDictionary();
                    nod.SetAt(name, NamedDict);
                    Tx.AddNewlyCreatedDBObject(NamedDict, true);
                }
                Tx.Commit();
            }
            lck.Dispose();
        }

        public static void writeXRecord(string dictKey, string name, ResultBuffer rbuf)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            var lck = doc.LockDocument();

            // A null buffer ends the call before anything is created, so not even the
            // sub-dictionary is added.
            if (rbuf == null)
            {
                lck.Dispose();
                return;
            }

            CheckorCreateAppDictionary(dictKey);   // app name //appkey

            try
            {
            // start transaction
            using (Transaction Tx = doc.TransactionManager.StartTransaction())
            {
                // open NOD for write
                DBDictionary nod = (DBDictionary)Tx.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                // open dictionary for write
                DBDictionary dict = (DBDictionary)Tx.GetObject(nod.GetAt(dictKey), OpenMode.ForWrite);

                // check that XRecord doesn't already exist
                List<string> list = ListaOsovina(dictKey);
                // New name: the Xrecord is built around rbuf, set into the dictionary, then
                // registered with the transaction so that the commit makes it part of the drawing.
                if (!list.Contains(name))
                {
                    // create and populate XRecord
                    Xrecord InsXRec = new Xrecord();
                    InsXRec.Data = rbuf;
                    // add XRecord to dictionary
                    
                    dict.SetAt(name, InsXRec);
                    Tx.AddNewlyCreatedDBObject(InsXRec, true);

                }
                else
                {
                    // On OK, updateXRecord writes the data under its own lock and nested
                    // transaction while this one is still open. On Cancel the record stays as it
                    // was, and the outer commit below then has no changes to save.
                    var res = MessageBox.Show("Entry with name:\"" + name + "\", already exists!\nOverwrite existing?", "Confirmation", MessageBoxButtons.OKCancel);
                    if (res == DialogResult.OK)
                        updateXRecord(dictKey, name, rbuf);
                }
                // commit transaction
                Tx.Commit();
            }
            }
            finally
            {
                // The lock is released in finally, so an exception thrown inside the transaction
                // still frees the document.
                lck.Dispose();
            }
        }

        /// <summary>
        /// Renames entry oldName to newName inside sub-dictionary dictKey, and does nothing if
        /// oldName is not present. On that path the early return leaves the using block without a
        /// commit, so the transaction is aborted.
        /// </summary>
        public static void updateDictName(string dictKey, string oldName, string newName)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            var lck = doc.LockDocument();

            CheckorCreateAppDictionary(dictKey);   // app name //appkey

            // start transaction
            using (Transaction Tx = doc.TransactionManager.StartTransaction())
            {
                // open NOD for write
                DBDictionary nod = (DBDictionary)Tx.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                // open dictionary for write
                DBDictionary dict = (DBDictionary)Tx.GetObject(nod.GetAt(dictKey), OpenMode.ForWrite);

                // check that XRecord exists
                List<string> list = ListaOsovina(dictKey);
                if (!list.Contains(oldName))
                {
                    lck.Dispose();
                    return;
                }
                else
                {
                    // SetName keeps the same Xrecord object and changes only the key it is stored
                    // under.
                    dict.SetName(oldName, newName);
                }
                // commit transaction
                Tx.Commit();
            }
            lck.Dispose();
        }
        /// <summary>
        /// Adds the record if name is absent, otherwise replaces its whole data buffer with rbuf,
        /// so the old values are not merged. Like writeXRecord, it creates the sub-dictionary
        /// first, but it never asks the user.
        /// </summary>
        public static void updateXRecord(string dictKey, string name, ResultBuffer rbuf)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            var lck = doc.LockDocument();

            CheckorCreateAppDictionary(dictKey);   // app name //appkey
            // Undo recording is switched off for the whole write and switched back on when the
            // write ends. If an exception escapes, the finally block still switches it back on.
            db.DisableUndoRecording(true);
            try
            {
            // start transaction
            using (Transaction Tx = doc.TransactionManager.StartTransaction())
            {
                // open NOD for write
                DBDictionary nod = (DBDictionary)Tx.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                // open dictionary for write
                using (DBDictionary dict = (DBDictionary)Tx.GetObject(nod.GetAt(dictKey), OpenMode.ForWrite))
                {

                    // check that XRecord already exists
                    List<string> list = ListaOsovina(dictKey);
                    if (!list.Contains(name))
                    {
                        // create and populate XRecord
                        Xrecord InsXRec = new Xrecord();
                        InsXRec.Data = rbuf;
                        // add XRecord to dictionary
                        dict.SetAt(name, InsXRec);
                        Tx.AddNewlyCreatedDBObject(InsXRec, true);

                    }
                    else
                    {
                        // open existing XRecord
                        Xrecord InsXRec = (Xrecord)Tx.GetObject(dict.GetAt(name), OpenMode.ForWrite);
                        // update with new data buffer
                        InsXRec.Data = rbuf;
                    }
                }
                // commit transaction
                Tx.Commit();
            }
            }
            finally
            {
                db.DisableUndoRecording(false);
                lck.Dispose();
            }
        }
        /// <summary>
        /// Returns false when name is not in the sub-dictionary and true after removing it. It does
        /// not create dictKey first, so a missing sub-dictionary makes nod.GetAt throw.
        /// </summary>
        public static bool removeXRecord(string dictKey, string name)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            var lck = doc.LockDocument();
            using (Transaction Tx = doc.TransactionManager.StartTransaction())
            {
                // open NOD for write
                DBDictionary nod = (DBDictionary)Tx.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                // open dictionary for write
                DBDictionary dict = (DBDictionary)Tx.GetObject(nod.GetAt(dictKey), OpenMode.ForWrite);

                // check that XRecord exists
                List<string> list = ListaOsovina(dictKey);
                // The early return skips Commit, so disposing the transaction aborts it, which
                // loses nothing because nothing was changed.
                if (!list.Contains(name))
                {
                    lck.Dispose();
                    return false;
                }
                else
                {
                    // remove XRecord
                    dict.Remove(name);
                }
                // commit transaction
                Tx.Commit();
            }
            lck.Dispose();
            return true;
        }

        /// <summary>
        /// Returns the data buffer of Xrecord name in sub-dictionary dictKey. Both objects are
        /// opened for write although they are only read. A missing dictKey, a missing name or a
        /// failed cast all end in the catch and return null, so callers cannot tell "not found"
        /// from other failures.
        /// </summary>
        public static ResultBuffer getXRecord(string dictKey, string name)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            var lck = doc.LockDocument();

            // This empty buffer is returned only if the lookup succeeds; it is then replaced at
            // the assignment from InsXRec.Data. The failure path returns null instead.
            ResultBuffer rbuf = new ResultBuffer();

            using (Transaction Tx = doc.TransactionManager.StartTransaction())
            {
                // open NOD for write
                DBDictionary nod = (DBDictionary)Tx.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);

                // The try sits inside the using, so on failure the transaction is disposed without
                // a commit after the lock is released.
                try
                {
                    // open dictionary for write
                    DBDictionary dict = (DBDictionary)Tx.GetObject(nod.GetAt(dictKey), OpenMode.ForWrite);
                    // open XRecord for write
                    Xrecord InsXRec = (Xrecord)Tx.GetObject(dict.GetAt(name), OpenMode.ForWrite);

                    rbuf = InsXRec.Data;

                    // commit transaction
                    Tx.Commit();

                }
                catch (System.Exception)
                {
                    lck.Dispose();
                    return null;
                }

            }
            lck.Dispose();
            

            return rbuf;
        }

    }

    
}
