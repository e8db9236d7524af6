/*
 * Stores and reads named Xrecords in sub-dictionaries of the active drawing's named objects
 * dictionary. dictadd, CheckorCreateAppDictionary and ListaOsovina each create a sub-dictionary
 * only when its key is absent, so an existing one is kept. writeXRecord needs its sub-dictionary
 * to exist already, and it uses ListaOsovina to get the current record names before it adds,
 * renames or overwrites a record. getXRecord reads one record's data back. Methods that lock the
 * document call Dispose on that lock once their transaction block ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace RalveTro
{
    public static class NOD
    {
        /// <summary>
        /// Opens the active document's named objects dictionary for read inside a transaction and
        /// returns that object once the using block has ended.
        /// </summary>
        static DBDictionary GetNOD()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            DBDictionary nod;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
            }
            return nod;
        }

        /// <summary>
        /// Checks every entry and keeps the last one whose key equals dict; when no key matches,
        /// the result is a default-constructed DBDictionaryEntry rather than null.
        /// </summary>
        static DBDictionaryEntry GetNODDict(string dict)
        {
            DBDictionary nod = GetNOD();
            DBDictionaryEntry respond = new DBDictionaryEntry();
            foreach (DBDictionaryEntry ent in nod)
            {
                if (ent.Key.ToString() == dict)
                {
                    respond = ent;
                }
            }
            return respond;
        }

        /// <summary>
        /// Works on the working database, not the active document, and returns true both when it
        /// adds the key and when the key was already there.
        /// </summary>
        public static bool dictadd(string dict)
        {
           
            using (Transaction tr = HostApplicationServices.WorkingDatabase.
                TransactionManager.StartTransaction())
            {
                DBDictionary NOD = tr.GetObject(HostApplicationServices.WorkingDatabase.
                    NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
                // The new dictionary is built before the check, but it is stored and registered
                // only when the key is missing.
                DBDictionary newDict = new DBDictionary();
                if (!NOD.Contains(dict))
                {
                    NOD.SetAt(dict, newDict);
                    // Registering the new object with the transaction makes it part of the
                    // database when Commit runs.
                    tr.AddNewlyCreatedDBObject(newDict, true);
                }
                tr.Commit();
                
            }
            return true;
        }

        /// <summary>
        /// Returns the entry keys of sub-dictionary name; if that key is absent, it creates an
        /// empty sub-dictionary and returns an empty list. The NOD is opened for write in both
        /// cases, which is why the document is locked.
        /// </summary>
        public static List<string> ListaOsovina(string name)
        {
            List<string> respond = new List<string>();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            DocumentLock docLock = doc.LockDocument();
            Database db = doc.Database;
            DBDictionary nod;

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                if (!nod.Contains(name))
                {
                    DBDictionary newDict = new DBDictionary();
                    nod.SetAt(name, newDict);
                    tr.AddNewlyCreatedDBObject(newDict, true);
                }
                else
                {
                    DBDictionary oDict = (DBDictionary)tr.GetObject(nod.GetAt(name), OpenMode.ForRead);
                    foreach (DBDictionaryEntry dbEntry in oDict)
                    {
                        respond.Add(dbEntry.Key);
                    }
                }
                tr.Commit();
            }
            docLock.Dispose();
            return respond;
        }


        /// <summary>
        /// Does the same create-if-absent step as ListaOsovina, but does not lock the document or
        /// return any names.
        /// </summary>
        public static void CheckorCreateAppDictionary(string name)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            DBDictionary nod;
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                if (!nod.Contains(name))
                {
                    DBDictionary newDict = new DBDictionary();
                    nod.SetAt(name, newDict);
                    tr.AddNewlyCreatedDBObject(newDict, true);
                }

                tr.Commit();
            }
        }



        /// <summary>
        /// When name is new, a fresh Xrecord holding rbuf is added. When name is taken and supress
        /// is false, an alert is shown and the method calls itself with "_1" appended, for example
        /// "A" becomes "A_1". That call leaves supress false, so a taken "A_1" leads on to "A_1_1".
        /// When supress is true, SetAt replaces the existing entry under the same name.
        /// </summary>
        public static void writeXRecord(string dictKey, string name, ResultBuffer rbuf, bool supress = false)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            DocumentLock docLock = doc.LockDocument();

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {

                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                DBDictionary appDict = (DBDictionary)tr.GetObject(nod.GetAt(dictKey), OpenMode.ForWrite);
                // dictKey is known to exist here because GetAt has just succeeded, so this call
                // only lists the existing names; it runs its own transaction and lock inside this
                // one.
                List<string> names = ListaOsovina(dictKey);

                if (!names.Contains(name))
                {
                    Xrecord xRec = new Xrecord();
                    xRec.Data = rbuf;
                    appDict.SetAt(name, xRec);
                    tr.AddNewlyCreatedDBObject(xRec, true);
                }
                else
                {
                    if (!supress)
                    {
                        Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("\"" + name + "\" already exists!" +
                            "\nAlignment will be saved with name: \"" + name + "_1\"!");

                        string new_name = name + "_1";
                        // The renamed write runs and commits its own transaction inside this one
                        // before the outer Commit below.
                        writeXRecord(dictKey, new_name, rbuf);

                    }
                    else
                    {
                        Xrecord xRec = new Xrecord();
                        xRec.Data = rbuf;
                        appDict.SetAt(name, xRec);
                        tr.AddNewlyCreatedDBObject(xRec, true);
                    }
                }

                tr.Commit();
            }
            docLock.Dispose();
        }

        /// <summary>
        /// Both dictKey and name must already exist; the result is the stored record's Data.
        /// </summary>
        public static ResultBuffer getXRecord(string dictKey, string name)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            DocumentLock docLock = doc.LockDocument();
            ResultBuffer respond = new ResultBuffer();
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                DBDictionary appDict = (DBDictionary)tr.GetObject(nod.GetAt(dictKey), OpenMode.ForRead);
                Xrecord xRec = (Xrecord)tr.GetObject(appDict.GetAt(name), OpenMode.ForRead);
                respond = xRec.Data;
                tr.Commit();
            }
            docLock.Dispose();
            return respond;
        }

    }
}
