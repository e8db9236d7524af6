// Stand-in of AutoCAD's drawing file: a plain text format of the stand-in's own (AutoCAD is absent here).
//
// THE DRAWING FORMAT (written by Database.SaveAs / SAVEAS, read by Database.ReadDwgFile / OPEN; the host's drawing
// listing is the same text). Line based, UTF-8:
//
//   ELRILOR-DRAWING 1                      first line
//   ; anything                             a comment line (ignored), blank lines are ignored too
//   HEADER                                 the header values follow as fields (CLAYER, TEXTSTYLE, CTAB, ...)
//   OBJECT <handle> <Type> owner=<handle>  starts an object: handle in hexadecimal, Type = the stand-in's class name
//                                          (BlockTableRecord, Line, DBDictionary, Xrecord, Group, Layout, ...),
//                                          owner = the owning object's handle (0 for the tables and the NOD)
//     Key: value                           a field of the current object (two leading spaces). A key may repeat
//                                          (vertices, entries, XData items); their order is kept.
//
// Values: text as is, with \ written \\, a line break \n, a carriage return \r; numbers in invariant culture
// (doubles round-trip exactly); true/false; points and vectors "x,y,z" (2D "x,y"); object references as the
// handle of the object (0 = none). Typed values (XData, xrecord data) are "<code> <kind> <value>" where kind is
// t text, d double, s Int16, n Int32, l Int64, B bool, y byte, p Point3d, q Point2d, v Vector3d, i ObjectId,
// H Handle, h handle text, b binary (hex bytes), 0 no value.
//
// Objects are listed as a tree: each symbol table with its records; each block (BlockTableRecord) with its
// entities, each entity with what it owns (attributes, vertices, extension dictionary); the named-object dictionary
// with its entries (groups, layouts, xrecords, styles). Erased objects are not written.
//
// Reading is lenient, for hand-written drawings: HEADER may be left out (the tables and the NOD are then the
// objects of their class with owner=0), and a table or block written without its Record/Entity lines takes the
// objects that name it as owner, in file order. A block drawing can thus be as plain as:
//   ELRILOR-DRAWING 1
//   OBJECT 1 BlockTable owner=0
//   OBJECT 2 BlockTableRecord owner=1
//     Name: *Model_Space
//   OBJECT 3 Line owner=2
//     Layer: 0
//     Start: 0,0,0
//     End: 1,0,0
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>Collects the fields of one object, in order.</summary>
    public sealed class DwgTextWriter
    {
        internal readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();
        internal static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public void Put(string key, string value) { if (value != null) Fields.Add(new KeyValuePair<string, string>(key, value)); }
        public void Put(string key, double value) => Put(key, D(value));
        public void Put(string key, int value) => Put(key, value.ToString(Inv));
        public void Put(string key, long value) => Put(key, value.ToString(Inv));
        public void Put(string key, bool value) => Put(key, value ? "true" : "false");
        public void Put(string key, Point3d value) => Put(key, D(value.X) + "," + D(value.Y) + "," + D(value.Z));
        public void Put(string key, Point2d value) => Put(key, D(value.X) + "," + D(value.Y));
        public void Put(string key, Vector3d value) => Put(key, D(value.X) + "," + D(value.Y) + "," + D(value.Z));
        public void Put(string key, Vector2d value) => Put(key, D(value.X) + "," + D(value.Y));
        public void Put(string key, ObjectId value) => Put(key, value.IsNull ? "0" : value.H.ToString("X"));
        public void Put(string key, Enum value) => Put(key, value.ToString());
        public void Put(string key, Color value) { if (value != null) Put(key, value.ToText()); }
        public void PutTyped(string key, TypedValue v) => Put(key, v.TypeCode.ToString(Inv) + " " + TypedText(v.Value));

        internal static string D(double d) => d.ToString("R", Inv);

        private static string TypedText(object v)
        {
            switch (v)
            {
                case null: return "0";
                case string s: return "t " + s;
                case double d: return "d " + D(d);
                case float f: return "d " + D(f);
                case short s: return "s " + s.ToString(Inv);
                case int n: return "n " + n.ToString(Inv);
                case long l: return "l " + l.ToString(Inv);
                case bool b: return "B " + (b ? "true" : "false");
                case byte y: return "y " + y.ToString(Inv);
                case Point3d p: return "p " + D(p.X) + "," + D(p.Y) + "," + D(p.Z);
                case Point2d q: return "q " + D(q.X) + "," + D(q.Y);
                case Vector3d w: return "v " + D(w.X) + "," + D(w.Y) + "," + D(w.Z);
                case ObjectId i: return "i " + (i.IsNull ? "0" : i.H.ToString("X"));
                case Handle h: return "H " + h.ToString();
                case byte[] b: return "b " + BitConverter.ToString(b).Replace("-", "");
                default: return "t " + Convert.ToString(v, Inv);
            }
        }

        internal static string Escape(string s)
        {
            if (s.IndexOfAny(new[] { '\\', '\n', '\r' }) < 0) return s;
            return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
        }
    }

    /// <summary>Gives the fields of one object back, with references resolved in the database being read.</summary>
    public sealed class DwgTextReader
    {
        private readonly List<KeyValuePair<string, string>> fields;
        private readonly Func<long, ObjectId> resolve;
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal DwgTextReader(List<KeyValuePair<string, string>> fields, Func<long, ObjectId> resolve) { this.fields = fields; this.resolve = resolve; }

        public bool Has(string key) => fields.Any(f => f.Key == key);
        public string Get(string key) { foreach (var f in fields) if (f.Key == key) return f.Value; return null; }
        public List<string> GetAll(string key) => fields.Where(f => f.Key == key).Select(f => f.Value).ToList();
        public double GetDouble(string key) => Dbl(Get(key));
        public double GetDouble(string key, double fallback) => Has(key) ? GetDouble(key) : fallback;
        public int GetInt(string key) => int.Parse(Get(key), Inv);
        public int GetInt(string key, int fallback) => Has(key) ? GetInt(key) : fallback;
        public bool GetBool(string key) => Get(key) == "true";
        public bool GetBool(string key, bool fallback) => Has(key) ? GetBool(key) : fallback;
        public Point3d GetPoint3d(string key) => ToPoint3d(Get(key));
        public Point2d GetPoint2d(string key) => ToPoint2d(Get(key));
        public Vector3d GetVector3d(string key) => ToVector3d(Get(key));
        public ObjectId GetId(string key) => ToId(Get(key));
        public T GetEnum<T>(string key) where T : struct => (T)Enum.Parse(typeof(T), Get(key));
        public T GetEnum<T>(string key, T fallback) where T : struct => Has(key) ? GetEnum<T>(key) : fallback;

        public ObjectId ToId(string v) { if (string.IsNullOrEmpty(v) || v == "0") return ObjectId.Null; return resolve(Handle.Parse(v)); }
        public static double Dbl(string v) => double.Parse(v, Inv);
        private static double[] Parts(string v) => v.Split(',').Select(Dbl).ToArray();
        public static Point3d ToPoint3d(string v) { var a = Parts(v); return new Point3d(a[0], a[1], a.Length > 2 ? a[2] : 0); }
        public static Point2d ToPoint2d(string v) { var a = Parts(v); return new Point2d(a[0], a[1]); }
        public static Vector3d ToVector3d(string v) { var a = Parts(v); return new Vector3d(a[0], a[1], a.Length > 2 ? a[2] : 0); }

        internal long GetHandle(string key) { var v = Get(key); return string.IsNullOrEmpty(v) ? 0 : Handle.Parse(v); }

        internal List<TypedValue> GetAllTyped(string key) => GetAll(key).Select(ParseTyped).ToList();

        private TypedValue ParseTyped(string s)
        {
            int sp = s.IndexOf(' ');
            short code = short.Parse(sp < 0 ? s : s.Substring(0, sp), Inv);
            if (sp < 0) return new TypedValue(code);
            string rest = s.Substring(sp + 1);
            char kind = rest[0];
            string v = rest.Length > 2 ? rest.Substring(2) : "";
            object val;
            switch (kind)
            {
                case 't': val = v; break;
                case 'd': val = Dbl(v); break;
                case 's': val = short.Parse(v, Inv); break;
                case 'n': val = int.Parse(v, Inv); break;
                case 'l': val = long.Parse(v, Inv); break;
                case 'B': val = v == "true"; break;
                case 'y': val = byte.Parse(v, Inv); break;
                case 'p': val = ToPoint3d(v); break;
                case 'q': val = ToPoint2d(v); break;
                case 'v': val = ToVector3d(v); break;
                case 'i': val = ToId(v); break;
                case 'H': val = new Handle(Handle.Parse(v)); break;
                case 'b': val = Enumerable.Range(0, v.Length / 2).Select(i => Convert.ToByte(v.Substring(i * 2, 2), 16)).ToArray(); break;
                default: val = null; break;
            }
            return new TypedValue(code, val);
        }
    }

    /// <summary>Reads and writes drawings; snapshots and copies objects through their fields.</summary>
    internal static class DwgFormat
    {
        internal const string Magic = "ELRILOR-DRAWING 1";

        internal sealed class Snapshot
        {
            public List<KeyValuePair<string, string>> Fields;
            public long Owner;
            public bool Erased;
        }

        internal static List<KeyValuePair<string, string>> FieldsOf(DBObject o)
        {
            var w = new DwgTextWriter();
            o.WriteFields(w);
            return w.Fields;
        }

        /// <summary>Whether an object differs from a recorded state (opening for write alone changes nothing).</summary>
        internal static bool Changed(DBObject o, Snapshot s)
        {
            if (o.ownerHandle != s.Owner || o.erased != s.Erased) return true;
            var now = Snap(o).Fields;
            if (now.Count != s.Fields.Count) return true;
            for (int i = 0; i < now.Count; i++) if (now[i].Key != s.Fields[i].Key || now[i].Value != s.Fields[i].Value) return true;
            return false;
        }

        /// <summary>A state to put back on abort: unlike a file, it keeps a group's members erased since.</summary>
        [ThreadStatic] internal static bool Snapping;
        internal static Snapshot Snap(DBObject o)
        {
            Snapping = true;
            try { return new Snapshot { Fields = FieldsOf(o), Owner = o.ownerHandle, Erased = o.erased }; }
            finally { Snapping = false; }
        }

        /// <summary>The stand-in class an object is written as (a plug-in subclass is written as its stand-in base).</summary>
        internal static Type StandInType(Type t)
        {
            var asm = typeof(DBObject).Assembly;
            while (t.Assembly != asm) t = t.BaseType;
            return t;
        }

        internal static DBObject Create(Type t) => (DBObject)Activator.CreateInstance(t, true);

        internal static Type TypeByName(string name)
        {
            var t = typeof(DBObject).Assembly.GetType("Autodesk.AutoCAD.DatabaseServices." + name);
            if (t == null || !typeof(DBObject).IsAssignableFrom(t)) throw new Exception(ErrorStatus.InvalidInput, "Unknown object type in drawing: " + name);
            return t;
        }

        /// <summary>Copies every instance field of 'from' into 'to' (same class), apart from the identity.</summary>
        private static void CopyState(DBObject from, DBObject to)
        {
            for (var t = StandInType(to.GetType()); t != null && t != typeof(DBObject).BaseType; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (t == typeof(DBObject) && (f.Name == nameof(DBObject.db) || f.Name == nameof(DBObject.handle) || f.Name == nameof(DBObject.writeEnabled))) continue;
                    f.SetValue(to, f.GetValue(from));
                }
        }

        /// <summary>Puts an object back to a recorded state (abort).</summary>
        [ThreadStatic] internal static bool Restoring;

        internal static void Restore(DBObject o, Snapshot s)
        {
            var db = o.db;
            var fresh = Create(StandInType(o.GetType()));   // outside the database, so reading it records nothing
            Restoring = true;   // owned objects (attributes) are taken back, not left to a copy
            try { fresh.ReadFields(new DwgTextReader(s.Fields, h => new ObjectId(db, h))); }
            finally { Restoring = false; }
            CopyState(fresh, o);
            o.ownerHandle = s.Owner;
            o.erased = s.Erased;
        }

        /// <summary>A copy of an object, outside any database; references still point into the source database.</summary>
        internal static DBObject CopyOf(DBObject o, Database source)
        {
            var fresh = Create(StandInType(o.GetType()));
            fresh.ReadFields(new DwgTextReader(FieldsOf(o), h => new ObjectId(source, h)));
            fresh.extDictHandle = 0;
            return fresh;
        }

        // ---------------- writing ----------------
        internal static string Write(Database db)
        {
            var sb = new StringBuilder();
            sb.Append(Magic).Append('\n');
            sb.Append("HEADER\n");
            var h = new DwgTextWriter();
            h.Put("HANDSEED", db.NextHandle.ToString("X"));
            h.Put("CLAYER", db.Clayer); h.Put("TEXTSTYLE", db.Textstyle); h.Put("CTABLESTYLE", db.Tablestyle);
            h.Put("CELTYPE", db.Celtype); h.Put("DIMSTYLE", db.Dimstyle);
            h.Put("CECOLOR", db.cecolor.ToText()); h.Put("CELWEIGHT", db.celweight); h.Put("CELTSCALE", db.celtscale);
            h.Put("LTSCALE", db.ltscale); h.Put("TEXTSIZE", db.textsize); h.Put("INSUNITS", db.insunits); h.Put("CTAB", db.ctab);
            foreach (var (key, id) in new[] { ("BLOCKTABLE", db.blockTable), ("LAYERTABLE", db.layerTable), ("TEXTSTYLETABLE", db.textStyleTable),
                ("LINETYPETABLE", db.linetypeTable), ("REGAPPTABLE", db.regAppTable), ("DIMSTYLETABLE", db.dimStyleTable), ("UCSTABLE", db.ucsTable),
                ("VIEWTABLE", db.viewTable), ("VIEWPORTTABLE", db.viewportTable), ("NOD", db.nod) })
                h.Put(key, id.ToString("X"));
            foreach (var f in h.Fields) sb.Append("  ").Append(f.Key).Append(": ").Append(DwgTextWriter.Escape(f.Value)).Append('\n');

            var live = db.Objects.Values.Where(o => !o.erased).OrderBy(o => o.handle).ToList();
            var children = live.ToLookup(o => o.ownerHandle);
            var done = new HashSet<long>();
            var roots = new[] { db.blockTable, db.layerTable, db.textStyleTable, db.linetypeTable, db.regAppTable, db.dimStyleTable,
                db.ucsTable, db.viewTable, db.viewportTable, db.nod };
            foreach (var r in roots) { var o = db.Lookup(r); if (o != null && !o.erased) WriteTree(sb, o, children, done, db); }
            foreach (var o in live) if (!done.Contains(o.handle)) WriteTree(sb, o, children, done, db);
            return sb.ToString();
        }

        private static void WriteTree(StringBuilder sb, DBObject o, ILookup<long, DBObject> children, HashSet<long> done, Database db)
        {
            if (!done.Add(o.handle)) return;
            sb.Append('\n').Append("OBJECT ").Append(o.handle.ToString("X")).Append(' ').Append(StandInType(o.GetType()).Name)
              .Append(" owner=").Append(o.ownerHandle.ToString("X")).Append('\n');
            foreach (var f in FieldsOf(o)) sb.Append("  ").Append(f.Key).Append(": ").Append(DwgTextWriter.Escape(f.Value)).Append('\n');
            // owned objects in their owner's order where the owner keeps one, else by handle
            IEnumerable<DBObject> kids = children[o.handle];
            var ordered = o is IOwnerOrder oo ? oo.OwnedOrder().Select(db.Lookup).Where(k => k != null && !k.erased && k.ownerHandle == o.handle).ToList() : new List<DBObject>();
            foreach (var k in ordered) WriteTree(sb, k, children, done, db);
            foreach (var k in kids) WriteTree(sb, k, children, done, db);
        }

        // ---------------- reading ----------------
        private sealed class Rec { public long Handle, Owner; public string Type; public List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>(); }

        private static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0) return s;
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        internal static void Read(Database db, string text)
        {
            var lines = text.Replace("\r\n", "\n").Split('\n');
            if (lines.Length == 0 || lines[0].Trim() != Magic) throw new Exception(ErrorStatus.DwgNotRecoverable, "eBadDwgHeader");
            var header = new List<KeyValuePair<string, string>>();
            var recs = new List<Rec>();
            List<KeyValuePair<string, string>> cur = null;
            for (int n = 1; n < lines.Length; n++)
            {
                var line = lines[n];
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith(";")) continue;
                if (line.StartsWith("  "))
                {
                    if (cur == null) throw new Exception(ErrorStatus.DwgNotRecoverable, "Field outside an object, line " + (n + 1));
                    var body = line.Substring(2);
                    int c = body.IndexOf(':');
                    if (c < 0) throw new Exception(ErrorStatus.DwgNotRecoverable, "Field without ':', line " + (n + 1));
                    var v = body.Substring(c + 1);
                    if (v.StartsWith(" ")) v = v.Substring(1);
                    cur.Add(new KeyValuePair<string, string>(body.Substring(0, c).Trim(), Unescape(v)));
                }
                else if (line.Trim() == "HEADER") cur = header;
                else if (line.StartsWith("OBJECT "))
                {
                    var p = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var r = new Rec { Handle = Handle.Parse(p[1]), Type = p[2] };
                    var ow = p.FirstOrDefault(x => x.StartsWith("owner="));
                    r.Owner = ow == null ? 0 : Handle.Parse(ow.Substring(6));
                    recs.Add(r); cur = r.Fields;
                }
                else throw new Exception(ErrorStatus.DwgNotRecoverable, "Unreadable line " + (n + 1) + ": " + line);
            }

            db.Objects.Clear();
            db.NextHandle = 1;
            var objs = new List<(DBObject, Rec)>();
            foreach (var r in recs)
            {
                var o = Create(TypeByName(r.Type));
                db.AddLoaded(o, r.Handle, r.Owner);
                objs.Add((o, r));
            }
            foreach (var (o, r) in objs) o.ReadFields(new DwgTextReader(r.Fields, hh => new ObjectId(db, hh)));
            // owners written without their lists (a hand-written drawing) take the objects that name them as owner
            var byOwner = objs.Select(x => x.Item1).ToLookup(x => x.ownerHandle);
            foreach (var (o, r) in objs)
            {
                if (o is SymbolTable st && st.records.Count == 0) st.records.AddRange(byOwner[o.handle].OfType<SymbolTableRecord>().Select(x => x.handle));
                else if (o is BlockTableRecord b && b.entities.Count == 0) b.entities.AddRange(byOwner[o.handle].OfType<Entity>().Where(x => x.GetType().Name != "AttributeReference").Select(x => x.handle));
            }

            var hr = new DwgTextReader(header, hh => new ObjectId(db, hh));
            long H(string k) => hr.GetHandle(k);
            db.blockTable = H("BLOCKTABLE"); db.layerTable = H("LAYERTABLE"); db.textStyleTable = H("TEXTSTYLETABLE");
            db.linetypeTable = H("LINETYPETABLE"); db.regAppTable = H("REGAPPTABLE"); db.dimStyleTable = H("DIMSTYLETABLE");
            db.ucsTable = H("UCSTABLE"); db.viewTable = H("VIEWTABLE"); db.viewportTable = H("VIEWPORTTABLE"); db.nod = H("NOD");
            // a hand-written drawing may leave the table handles out: the tables are then found by their class
            long Root<T>(long h) where T : DBObject => h != 0 ? h : objs.Select(x => x.Item1).FirstOrDefault(x => x is T && x.ownerHandle == 0)?.handle ?? 0;
            db.blockTable = Root<BlockTable>(db.blockTable); db.layerTable = Root<LayerTable>(db.layerTable);
            db.textStyleTable = Root<TextStyleTable>(db.textStyleTable); db.linetypeTable = Root<LinetypeTable>(db.linetypeTable);
            db.regAppTable = Root<RegAppTable>(db.regAppTable); db.dimStyleTable = Root<DimStyleTable>(db.dimStyleTable);
            db.ucsTable = Root<UcsTable>(db.ucsTable); db.viewTable = Root<ViewTable>(db.viewTable);
            db.viewportTable = Root<ViewportTable>(db.viewportTable); db.nod = Root<DBDictionary>(db.nod);
            db.clayer = H("CLAYER"); db.textstyle = H("TEXTSTYLE"); db.tablestyle = H("CTABLESTYLE"); db.celtype = H("CELTYPE"); db.dimstyle = H("DIMSTYLE");
            if (hr.Has("CECOLOR")) db.cecolor = Color.FromText(hr.Get("CECOLOR"));
            db.celweight = hr.GetEnum("CELWEIGHT", LineWeight.ByLayer);
            db.celtscale = hr.GetDouble("CELTSCALE", 1); db.ltscale = hr.GetDouble("LTSCALE", 1); db.textsize = hr.GetDouble("TEXTSIZE", 2.5);
            db.insunits = hr.GetEnum("INSUNITS", UnitsValue.Millimeters);
            db.ctab = hr.Get("CTAB") ?? "Model";
            if (hr.Has("HANDSEED")) db.NextHandle = Math.Max(db.NextHandle, H("HANDSEED"));
            if (db.clayer == 0 || db.Lookup(db.clayer) == null) db.clayer = db.FindRecord(db.layerTable, "0")?.handle ?? 0;
        }

        // ---------------- a new drawing ----------------
        internal static void BuildDefault(Database db)
        {
            T Add<T>(T o, long owner) where T : DBObject { db.AddObject(o, owner); return o; }
            var bt = Add(new BlockTable(), 0); db.blockTable = bt.handle;
            var lt = Add(new LayerTable(), 0); db.layerTable = lt.handle;
            var st = Add(new TextStyleTable(), 0); db.textStyleTable = st.handle;
            var ltt = Add(new LinetypeTable(), 0); db.linetypeTable = ltt.handle;
            var ra = Add(new RegAppTable(), 0); db.regAppTable = ra.handle;
            var ds = Add(new DimStyleTable(), 0); db.dimStyleTable = ds.handle;
            var uc = Add(new UcsTable(), 0); db.ucsTable = uc.handle;
            var vt = Add(new ViewTable(), 0); db.viewTable = vt.handle;
            var vp = Add(new ViewportTable(), 0); db.viewportTable = vp.handle;
            var nod = Add(new DBDictionary(), 0); db.nod = nod.handle;

            foreach (var n in new[] { "ByBlock", "ByLayer", "Continuous" }) ltt.Add(new LinetypeTableRecord { Name = n });
            db.celtype = ltt.Find("ByLayer").handle;
            var l0 = new LayerTableRecord { Name = "0" };
            lt.Add(l0);
            db.clayer = l0.handle;
            var std = new TextStyleTableRecord { Name = "Standard", FileName = "txt", TextSize = 0 };
            st.Add(std);
            db.textstyle = std.handle;
            ra.Add(new RegAppTableRecord { Name = "ACAD" });
            var dst = new DimStyleTableRecord { Name = "Standard" };
            ds.Add(dst); db.dimstyle = dst.handle;
            vp.Add(new ViewportTableRecord { Name = "*Active" });

            var ms = new BlockTableRecord { Name = BlockTableRecord.ModelSpace }; bt.Add(ms);
            var ps = new BlockTableRecord { Name = BlockTableRecord.PaperSpace }; bt.Add(ps);
            var ps0 = new BlockTableRecord { Name = "*Paper_Space0" }; bt.Add(ps0);

            var groups = new DBDictionary(); nod.SetAt("ACAD_GROUP", groups);
            var layouts = new DBDictionary(); nod.SetAt("ACAD_LAYOUT", layouts);
            nod.SetAt("ACAD_PLOTSETTINGS", new DBDictionary());
            var tstyles = new DBDictionary(); nod.SetAt("ACAD_TABLESTYLE", tstyles);
            var mstyles = new DBDictionary(); nod.SetAt("ACAD_MLEADERSTYLE", mstyles);
            // the standard table and multileader styles are entity-side classes; made when the stand-in has them
            var tsType = typeof(DBObject).Assembly.GetType("Autodesk.AutoCAD.DatabaseServices.TableStyle");
            if (tsType != null) { var ts = Create(tsType); tstyles.SetAt("Standard", ts); db.tablestyle = ts.handle; }
            var mlType = typeof(DBObject).Assembly.GetType("Autodesk.AutoCAD.DatabaseServices.MLeaderStyle");
            if (mlType != null) mstyles.SetAt("Standard", Create(mlType));

            int tab = 0;
            foreach (var (name, b) in new[] { ("Model", ms), ("Layout1", ps), ("Layout2", ps0) })
            {
                var l = new Layout { LayoutName = name, TabOrder = tab++ };
                layouts.SetAt(name, l);
                l.blockRecord = b.handle;
                b.layoutHandle = l.handle;
            }
            db.ctab = "Model";
            db.NextHandle = Math.Max(db.NextHandle, 0x20);
        }

        // ---------------- blocks from another drawing ----------------
        /// <summary>Makes (or remakes) block 'name' in target from the model space of source, with the layers, styles,
        /// linetypes, regapps and blocks it uses that target lacks.</summary>
        internal static ObjectId InsertAsBlock(Database target, string name, Database source, bool isXref, string xrefPath)
        {
            var map = new Dictionary<long, long>();
            var copies = new List<(DBObject src, DBObject copy)>();
            var tm = target.TransactionManager;

            void CopyTree(DBObject src, long newOwner)
            {
                var c = Create(StandInType(src.GetType()));
                target.AddObject(c, newOwner);
                map[src.handle] = c.handle;
                copies.Add((src, c));
                foreach (var k in source.Objects.Values.Where(x => x.ownerHandle == src.handle && !x.erased).OrderBy(x => x.handle).ToList()) CopyTree(k, c.handle);
            }

            // symbol-table records by name
            foreach (var (st, tt) in new[] { (source.layerTable, target.layerTable), (source.linetypeTable, target.linetypeTable),
                (source.textStyleTable, target.textStyleTable), (source.regAppTable, target.regAppTable), (source.dimStyleTable, target.dimStyleTable),
                (source.blockTable, target.blockTable) })
            {
                var stab = source.Lookup(st) as SymbolTable; var ttab = target.Lookup(tt) as SymbolTable;
                if (stab == null || ttab == null) continue;
                foreach (var rec in stab.Records().ToList())
                {
                    if (rec is BlockTableRecord sb && sb.IsLayout) continue;
                    var have = ttab.Find(rec.Name);
                    if (have != null) { map[rec.handle] = have.handle; continue; }
                    tm.Touch(ttab);
                    CopyTree(rec, ttab.handle);
                    ttab.AppendRecordHandle(map[rec.handle]);
                }
            }
            // the block itself
            var bt = (BlockTable)target.Lookup(target.blockTable);
            var btr = bt.Find(name) as BlockTableRecord;
            if (btr == null)
            {
                btr = new BlockTableRecord { Name = name };
                tm.Touch(bt);
                bt.Add(btr);
            }
            else
            {
                tm.Touch(btr);
                foreach (var e in btr.Entities().ToList()) e.Erase();
                btr.entities.Clear();
            }
            var ms = source.ModelSpace;
            var srcEnts = ms == null ? new List<Entity>() : ms.Entities().ToList();
            foreach (var e in srcEnts) CopyTree(e, btr.handle);
            foreach (var (src, c) in copies)
                c.ReadFields(new DwgTextReader(FieldsOf(src), h => map.TryGetValue(h, out var m) ? new ObjectId(target, m) : new ObjectId(target, 0)));
            foreach (var e in srcEnts) btr.entities.Add(map[e.handle]);
            if (isXref) { btr.xrefPath = xrefPath; btr.xrefDb = source; }
            return btr.ObjectId;
        }
    }

    /// <summary>An owner that keeps its owned objects in an order (blocks, tables, dictionaries).</summary>
    internal interface IOwnerOrder { IEnumerable<long> OwnedOrder(); }
}
