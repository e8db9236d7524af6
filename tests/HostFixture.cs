using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AcadHost;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace ELRILOR.Tests
{
    /// <summary>Loads the plug-in once into the host, with the update check pointed at a local server through the
    /// standard proxy setting, as a try on this machine would.</summary>
    public sealed class HostFixture : IDisposable
    {
        public static string BuildNumber = "25.128";
        readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        public readonly string LoadOutput;

        public HostFixture()
        {
            server.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port);
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "elrilor-tests")).FullName;
            LoadOutput = Host.LoadPlugin(Path.Combine(Path.GetDirectoryName(typeof(HostFixture).Assembly.Location), "ELRILOR.dll"));
        }

        void Serve()
        {
            while (true)
            {
                TcpClient accepted;
                try { accepted = server.AcceptTcpClient(); } catch (SocketException) { return; }
                using (var client = accepted)
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string line;
                    while (!string.IsNullOrEmpty(line = reader.ReadLine())) { }
                    var body = Encoding.ASCII.GetBytes(BuildNumber);
                    var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
            }
        }

        public void Dispose() => server.Stop();
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }

    /// <summary>Each test gets a new drawing; Run feeds a script to the host and returns what it printed.</summary>
    [Collection("host")]
    public abstract class HostTest
    {
        protected readonly HostFixture Fixture;

        protected HostTest(HostFixture fixture)
        {
            Fixture = fixture;
            BellaVan.LicenseManager._superLicense = false; // each test begins behind the licence check
            Host.NewDrawing();
        }

        protected static string Run(params string[] lines) => Host.Run(string.Join("\n", lines));

        protected static string Listing() => Host.Listing();

        // ---------------- helpers the test classes share ----------------
        /// <summary>Runs the script lines first, then lines.</summary>
        protected static string RunAfter(string[] first, params string[] lines) => Run(first.Concat(lines).ToArray());

        /// <summary>The script parts joined into one script.</summary>
        protected static string[] Lines(params string[][] parts) => parts.SelectMany(p => p).ToArray();

        /// <summary>Script lines that draw line (0,0)-(100,0), the tangent arc of radius 100 to (200,100) and line
        /// (200,100)-(200,200), then define them as alignment name from station sta (357.08 long).</summary>
        protected static string[] DrawAndDefine(string name, string sta = "0") => new[]
        {
            "(__ELRILORLicenseON)",
            "LINE", "0,0", "100,0", "",
            "ARC", "100,0", "170.71067811865476,29.28932188134524", "200,100",
            "LINE", "200,100", "200,200", "",
            "DEFINEALIGNMENT", "1,0", sta, "ALL", "", "@textBox1=" + name, "@OK",
        };

        /// <summary>Alignment A1 by DEFINEALIGNMENT: the line 0,0-100,0, stations 0 to 100.</summary>
        protected static readonly string[] StraightAlignment =
        {
            "(__ELRILORLicenseON)", "LINE", "0,0", "100,0", "", "DEFINEALIGNMENT", "1,0", "0", "ALL", "", "@textBox1=A1", "@OK",
        };

        /// <summary>LandXML text of A1 as DrawAndDefine draws it (357.08 long), with profile inside its Profile element.</summary>
        protected static string A1LandXml(string profile) => @"<?xml version=""1.0"" encoding=""UTF-8""?>
<LandXML xmlns=""http://www.landxml.org/schema/LandXML-1.2"" version=""1.2"">
  <Project name=""Alignments""/>
  <Alignments><Alignment name=""A1"" length=""357.079633"" staStart=""0"">
    <CoordGeom><Line><Start>0 0</Start><End>0 100</End></Line>
      <Curve rot=""ccw"" radius=""100""><Start>0 100</Start><Center>100 100</Center><End>100 200</End></Curve>
      <Line><Start>100 200</Start><End>200 200</End></Line></CoordGeom>
    <Profile>" + profile + @"</Profile>
  </Alignment></Alignments>
</LandXML>";

        /// <summary>Writes the LandXML text xml to file and returns the script lines that import all of it with LANDXML,
        /// then the answers.</summary>
        protected static string[] LandXmlImport(string file, string xml, params string[] answers)
        {
            File.WriteAllText(file, xml);
            return new[] { "(__ELRILORLicenseON)", "LANDXML", "I", "@toolStripButton1", file, "@toolStripButton2", "@OK" }.Concat(answers).ToArray();
        }

        /// <summary>Copies the block drawings blocks from support/ into the drawing's folder (DWGPREFIX, the current
        /// directory), where the jobs load them from.</summary>
        protected static void Support(params string[] blocks)
        {
            var dir = Path.Combine(Path.GetDirectoryName(typeof(HostTest).Assembly.Location), "..", "support");
            foreach (var b in blocks) File.Copy(Path.Combine(dir, b + ".dwg"), b + ".dwg", true);
        }

        protected static T InTransaction<T>(Func<Transaction, Database, T> f)
        {
            var db = Host.Database;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var r = f(tr, db);
                tr.Commit();
                return r;
            }
        }

        /// <summary>The data of record name in dictionary dict of the named-object dictionary, null when absent.</summary>
        protected static TypedValue[] Record(string dict, string name) => InTransaction((tr, db) =>
        {
            var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
            if (!nod.Contains(dict)) return null;
            var d = (DBDictionary)tr.GetObject(nod.GetAt(dict), OpenMode.ForRead);
            return d.Contains(name) ? ((Xrecord)tr.GetObject(d.GetAt(name), OpenMode.ForRead)).Data.AsArray() : null;
        });

        /// <summary>Every entity of model space of type T or a type derived from it, in drawing order.</summary>
        protected static T[] Entities<T>() where T : Entity => InTransaction((tr, db) =>
        {
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            return ms.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<T>().ToArray();
        });

        /// <summary>Every entity of model space of exactly type T (a Clothoid is no Polyline here), in drawing order.</summary>
        protected static T[] ExactEntities<T>() where T : Entity => Entities<T>().Where(e => e.GetType() == typeof(T)).ToArray();

        /// <summary>Groups whose description starts with prefix.</summary>
        protected static Group[] Groups(string prefix) => InTransaction((tr, db) =>
        {
            var gd = (DBDictionary)tr.GetObject(db.GroupDictionaryId, OpenMode.ForRead);
            return gd.Cast<DBDictionaryEntry>().Select(e => (Group)tr.GetObject(e.Value, OpenMode.ForRead))
                .Where(g => g.Description.StartsWith(prefix)).ToArray();
        });

        /// <summary>Groups whose description starts with prefix, with their member entities.</summary>
        protected static (Group group, Entity[] members)[] GroupsWithMembers(string prefix) => InTransaction((tr, db) =>
            Groups(prefix).Select(g => (g, g.GetAllEntityIds().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToArray())).ToArray());

        protected static Point3d[] Vertices(Polyline3d p) => InTransaction((tr, db) =>
            p.Cast<ObjectId>().Select(id => ((PolylineVertex3d)tr.GetObject(id, OpenMode.ForRead)).Position).ToArray());

        protected static TypedValue[] XData(DBObject o, string app) => o.GetXDataForApplication(app)?.AsArray();

        protected static void Near(double expected, double actual, double tol = 1e-6) => Assert.InRange(actual, expected - tol, expected + tol);
        protected static void Near(Point3d expected, Point3d actual, double tol = 1e-6) => Assert.True(expected.DistanceTo(actual) <= tol, $"expected {expected}, got {actual}");

        protected static void Near(IEnumerable<Point3d> expected, IEnumerable<Point3d> actual, double tol = 1e-6)
        {
            var e = expected.ToArray(); var a = actual.ToArray();
            Assert.True(e.Length == a.Length, "expected " + string.Join(" ", e) + ", got " + string.Join(" ", a));
            for (int i = 0; i < e.Length; i++) Near(e[i], a[i], tol);
        }
    }
}
