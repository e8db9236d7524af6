/*
 * Rebuilds slope-surface feature groups when the surface they were computed from is replaced by
 * another. UpdateSlopeGroups finds the CS__SlopeSurface groups whose stored surface handle equals
 * hOld and reads each group's offset, depth, bench width, slope, column and ditch values from
 * xdata. It then erases that group's faces, the group itself, the Slope feature polylines tied to
 * hOld and the tick-line groups that point at the erased group. Finally it calls
 * RecalculateSlopeToSurface with hNew, all inside one transaction that commits after every
 * matching group is handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using BellaVan;

namespace LorraLix
{
    public partial class MyPlugin : IExtensionApplication
    {
        #region update slope groups after modify slope surface
        public static void UpdateSlopeGroups(Handle hOld, Handle hNew)
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Nothing is written until the Commit at the end; an early return or an exception
            // disposes the transaction uncommitted, so none of the erasures take effect.
            using (Transaction acTrans = doc.Database.TransactionManager.StartTransaction())
            {
                var currspace = (BlockTableRecord)acTrans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);

                //get all feature groups
                var acGroupDict = (DBDictionary)acTrans.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForRead, false);
                var _lstGroups = new List<Group>();//store all feature groups
                foreach (DBDictionaryEntry entry in acGroupDict)
                {
                    var key = entry.Key;
                    var value = entry.Value;
                    var group = (Group)acTrans.GetObject(value, OpenMode.ForRead, false);
                    string groupName = group.Name;
                    string description = group.Description;
                    // Only groups with the CS__ prefix that carry ELRILOR_FeaturelineSurface xdata
                    // are collected.
                    if (!description.StartsWith("CS__")) continue;
                    var xrecordlst = group.GetXDataForApplication("ELRILOR_FeaturelineSurface");
                    if (xrecordlst == null) continue;
                    _lstGroups.Add(group);
                }

                // Returning here skips Commit, which changes nothing because no object has been
                // opened for write yet.
                if (_lstGroups.Count == 0) return;

                foreach (var groupitem in _lstGroups)
                {
                    var xbuffer = groupitem.GetXDataForApplication("ELRILOR_FeaturelineSurface");
                    if (xbuffer == null) continue;
                    var arr = xbuffer.AsArray();
                    if (arr.Length == 0) continue;

                    var desc = groupitem.Description;
                    // The broader CS__ filter above also admits other feature groups; only
                    // slope-surface groups are rebuilt.
                    if (!desc.StartsWith("CS__SlopeSurface;")) continue;

                    //get original surface handle
                    var surfaceHanlde = arr.ToList().Find(x => x.TypeCode == 1005);
                    // Find returns a default TypedValue with a null Value when no 1005 entry
                    // exists, so groups without a stored handle are skipped here.
                    if (surfaceHanlde.Value == null) continue;
                    int idxSurfaceHandle = arr.ToList().IndexOf(surfaceHanlde);
                    // The handle is stored as a hexadecimal string, e.g. "2A3F" parses to 0x2A3F.
                    var hSurface = new Handle(Convert.ToInt64(surfaceHanlde.Value.ToString(), 16));

                    if (hSurface != hOld) continue;

                    //get feature data
                    var arrData = arr.ToList().Find(x => x.TypeCode == 1010).Value as Point3d?;
                    // A missing 1010 entry yields a null Value, which the nullable cast turns into
                    // null.
                    if (!arrData.HasValue) continue;

                    double fldOffset = arrData.Value.X;
                    double fldDepth = arrData.Value.Y;
                    // Bench width is kept in Z; Convert.ToInt16 rounds half to even, so 2.5
                    // becomes 2 and 3.5 becomes 4.
                    int fldBenchWidth = Convert.ToInt16(arrData.Value.Z);
                    // These entries are read by fixed positions 3, 4 and 5. TrimStart with a
                    // character array strips every leading F or colon character, not just one
                    // prefix, before splitting on semicolons; e.g. "F:1.5;2" gives "1.5" and "2".
                    string[] fldSlopeVals = ((string)arr[3].Value).TrimStart("F:".ToCharArray()).Split(';');
                    string[] fldColVals = ((string)arr[4].Value).TrimStart("C:".ToCharArray()).Split(';');
                    string fldDitchName = arr[5].Value as string;

                    //replace old face objects in group
                    var _objids = new ObjectIdCollection();
                    var blnfaces = RalveTro.CSAlignment.GetGroupEntities(groupitem).ToList();
                    foreach (var blnface in blnfaces)
                    {
                        // Every member of a slope group is opened as a Face before being erased.
                        var face = (Face)acTrans.GetObject(blnface.ObjectId, OpenMode.ForWrite);
                        _objids.Add(face.ObjectId);
                        face.Erase(true);
                    }

                    //replace group
                    var sourceGroup = (Group)acTrans.GetObject(groupitem.ObjectId, OpenMode.ForWrite);
                    // The group's own handle is still read after this erase, to find the tick-line
                    // groups that refer to it.
                    sourceGroup.Remove(_objids);
                    sourceGroup.Erase(true);

                    //clean old feature lines and ticklines
                    var strFilter = new SelectionFilter(new TypedValue[]
                    {
                        new TypedValue((int) DxfCode.Start, "POLYLINE"),
                        new TypedValue((int) DxfCode.ExtendedDataRegAppName, "ELRILOR_FeatureLine"),
                    });

                    // This drawing-wide selection is repeated for each matching slope group.
                    var psr = doc.Editor.SelectAll(strFilter);
                    var _dicFtlDir = new Dictionary<Point3d, Handle>();
                    if (psr.Status == PromptStatus.OK && psr.Value.Count > 0)
                    {
                        foreach (ObjectId objectId in psr.Value.GetObjectIds())
                        {
                            var pol = (Polyline3d)acTrans.GetObject(objectId, OpenMode.ForWrite);
                            xbuffer = pol.GetXDataForApplication("ELRILOR_FeatureLine");
                            if (xbuffer == null) continue;
                            arr = xbuffer.AsArray();
                            if (arr.Length < 3) continue;
                            var str = arr[2].Value.ToString();
                            if (!str.StartsWith("Slope")) continue;
                            // A feature line belongs to the old surface only when its third xdata
                            // entry starts with Slope and its second is a handle whose string
                            // equals hOld.ToString().
                            if ((arr[1].TypeCode == 1005) && ((string)arr[1].Value == hOld.ToString()))
                            {
                                pol.Erase(true);
                            }
                        }
                    }

                    //get all tick line groups
                    var _lstGroupTicks = new List<Group>();
                    // The group dictionary is walked again for every matching slope group to
                    // collect tick-line groups.
                    foreach (DBDictionaryEntry entry in acGroupDict)
                    {
                        var key = entry.Key;
                        var value = entry.Value;
                        var group = (Group)acTrans.GetObject(value, OpenMode.ForRead, false);
                        string groupName = group.Name;
                        string description = group.Description;
                        if (!description.StartsWith("CS__")) continue;
                        var xrecordlst = group.GetXDataForApplication("ELRILOR_SlopeTickLines");
                        if (xrecordlst == null) continue;
                        _lstGroupTicks.Add(group);
                    }

                    foreach (var group in _lstGroupTicks)
                    {
                        var xdatalst = group.GetXDataForApplication("ELRILOR_SlopeTickLines");
                        if (xdatalst == null) continue;
                        var arrlst = xdatalst.AsArray();
                        if (arrlst.Length == 0) continue;
                        // Tick-line groups point back at their slope group through a handle in
                        // their second xdata entry; only those referring to the group just erased
                        // are cleared.
                        if (arrlst.Length > 1 && (arrlst[1].TypeCode == 1005) && ((string)arrlst[1].Value == sourceGroup.Handle.ToString()))
                        {
                            _objids = new ObjectIdCollection();
                            blnfaces = RalveTro.CSAlignment.GetGroupEntities(group).ToList(); 
                            foreach (var blnface in blnfaces)
                            {
                                // Every member of a matched tick-line group is opened as a Line
                                // before being erased.
                                var line = (Line)acTrans.GetObject(blnface.ObjectId, OpenMode.ForWrite);
                                _objids.Add(line.ObjectId);
                                line.Erase(true);
                            }

                            //replace ticklines group
                            var tickGroup = (Group)acTrans.GetObject(group.ObjectId, OpenMode.ForWrite);
                            tickGroup.Remove(_objids);
                            tickGroup.Erase(true);
                        }
                    }

                    //recalculate slope to new surface
                    RecalculateSlopeToSurface(hNew, (int)fldOffset, (int)fldDepth, fldBenchWidth, fldSlopeVals, fldColVals, fldDitchName);
                }

                // One commit covers the erasures for all matched groups. For each group,
                // RecalculateSlopeToSurface runs after that group's old objects are erased, and
                // the offset and depth passed to it are truncated to int.
                acTrans.Commit();
            }
        }
        #endregion
    }
}
