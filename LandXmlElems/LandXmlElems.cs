/*
 * Binds a LandXML document as a tree of plain classes: the root holds the project name, point
 * groups, surfaces and alignments; each surface holds a definition of points and faces; each
 * alignment holds its coordinate geometry, one profile and its superelevations. Every value stays
 * a string, as it appears in the file, so parsing numbers and splitting coordinate text is left to
 * the code that reads this model.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

// The LandXML 1.x elements the LandXML import reads, as an XmlSerializer model. Only the members
// FendaDex reads are bound; anything else in a file is skipped. Lists are never null: an absent
// element gives an empty list. Element and attribute names are LandXML's, read without namespace
// (NamespaceIgnorantXmlTextReader), so 1.0, 1.1 and 1.2 files all bind.
namespace LandXmlElems
{
    [XmlRoot("LandXML")]
    public class LandXML
    {
        /// <summary>
        /// Single-element members have no initializer, so Project, Surfaces and Alignments are null
        /// when the file lacks that element.
        /// </summary>
        [XmlElement("Project")] public Project Project;
        /// <summary>
        /// XmlElement on a list binds each CgPoints element directly under the root, with no
        /// wrapping element.
        /// </summary>
        [XmlElement("CgPoints")] public List<CgPoints> CgPoints = new List<CgPoints>();
        [XmlElement("Surfaces")] public Surfaces Surfaces;
        [XmlElement("Alignments")] public Alignments Alignments;
    }

    public class Project
    {
        [XmlAttribute("name")] public string Name;
    }

    public class CgPoints
    {
        [XmlAttribute("name")] public string Name = "";
        [XmlElement("CgPoint")] public List<CgPoint> CgPoint = new List<CgPoint>();
    }

    /// <summary>Text is "northing easting elevation".</summary>
    public class CgPoint
    {
        [XmlAttribute("name")] public string Name;
        [XmlAttribute("desc")] public string Desc;
        /// <summary>
        /// Holds the whole text content; splitting it into its three numbers is left to the reader.
        /// </summary>
        [XmlText] public string Text;
    }

    public class Surfaces
    {
        [XmlElement("Surface")] public List<Surface> Surface = new List<Surface>();
    }

    public class Surface
    {
        [XmlAttribute("name")] public string Name;
        [XmlElement("Definition")] public Definition Definition;
    }

    public class Definition
    {
        [XmlElement("Pnts")] public Pnts Pnts;
        [XmlElement("Faces")] public Faces Faces;
    }

    public class Pnts
    {
        [XmlElement("P")] public List<P> P = new List<P>();
    }

    public class P
    {
        [XmlAttribute("id")] public string Id;
        /// <summary>
        /// The point's coordinate text; faces refer to points by this Id, not by their position in
        /// the list.
        /// </summary>
        [XmlText] public string Text;
    }

    public class Faces
    {
        [XmlElement("F")] public List<F> F = new List<F>();
    }

    /// <summary>Text is the three point ids; I = "1" marks an invisible face.</summary>
    public class F
    {
        /// <summary>
        /// Kept as text, so a check for an invisible face compares against the string "1"; an
        /// absent attribute gives null.
        /// </summary>
        [XmlAttribute("i")] public string I;
        [XmlText] public string Text;
    }

    public class Alignments
    {
        [XmlElement("Alignment")] public List<Alignment> Alignment = new List<Alignment>();
    }

    public class Alignment
    {
        [XmlAttribute("name")] public string Name;
        [XmlAttribute("desc")] public string Desc;
        [XmlAttribute("length")] public string Length;
        [XmlAttribute("staStart")] public string StaStart;
        /// <summary>
        /// Null when the alignment has no CoordGeom element, unlike the lists inside it.
        /// </summary>
        [XmlElement("CoordGeom")] public CoordGeom CoordGeom;
        [XmlElement("Profile")] public Profile Profile;
        [XmlElement("Superelevation")] public List<Superelevation> Superelevation = new List<Superelevation>();
    }

    public class CoordGeom
    {
        /// <summary>
        /// Lines, curves and spirals go into separate lists, so their order relative to each other
        /// in the file is lost; only the order within each kind is kept.
        /// </summary>
        [XmlElement("Line")] public List<Line> Line = new List<Line>();
        [XmlElement("Curve")] public List<Curve> Curve = new List<Curve>();
        [XmlElement("Spiral")] public List<Spiral> Spiral = new List<Spiral>();
    }

    /// <summary>A Start, End, Center or PI element; Point is its text, "northing easting".</summary>
    public class PointType
    {
        /// <summary>
        /// Only the text is bound; any attributes on the point element are skipped.
        /// </summary>
        [XmlText] public string Point;
    }

    public class Line
    {
        [XmlElement("Start")] public PointType Start;
        [XmlElement("End")] public PointType End;
    }

    public class Curve
    {
        [XmlAttribute("rot")] public string Rot;
        [XmlAttribute("radius")] public string Radius;
        [XmlElement("Start")] public PointType Start;
        [XmlElement("Center")] public PointType Center;
        [XmlElement("End")] public PointType End;
    }

    public class Spiral
    {
        [XmlAttribute("length")] public string Length;
        [XmlAttribute("radiusStart")] public string RadiusStart;
        [XmlAttribute("radiusEnd")] public string RadiusEnd;
        [XmlAttribute("rot")] public string Rot;
        [XmlAttribute("spiType")] public string SpiType;
        [XmlElement("Start")] public PointType Start;
        [XmlElement("PI")] public PointType PI;
        [XmlElement("End")] public PointType End;
    }

    public class Profile
    {
        [XmlElement("ProfAlign")] public List<ProfAlign> ProfAlign = new List<ProfAlign>();
        [XmlElement("ProfSurf")] public List<ProfSurf> ProfSurf = new List<ProfSurf>();
    }

    /// <summary>Each PVI is "station elevation".</summary>
    public class ProfAlign
    {
        [XmlAttribute("name")] public string Name;
        /// <summary>
        /// Each PVI element becomes one string; PVIs and ParaCurves are separate lists, so how they
        /// interleave in the file is not kept.
        /// </summary>
        [XmlElement("PVI")] public List<string> PVI = new List<string>();
        [XmlElement("ParaCurve")] public List<ParaCurve> ParaCurve = new List<ParaCurve>();
    }

    public class ParaCurve
    {
        [XmlAttribute("length")] public string Length;
        /// <summary>
        /// The curve's own "station elevation" text, with its length in the attribute above.
        /// </summary>
        [XmlText] public string Text;
    }

    /// <summary>PntList2D is "station elevation station elevation ...".</summary>
    public class ProfSurf
    {
        [XmlAttribute("name")] public string Name;
        /// <summary>
        /// One string per ProfSurf; if the element is repeated, only one value is kept in this
        /// field.
        /// </summary>
        [XmlElement("PntList2D")] public string PntList2D;
    }

    public class Superelevation
    {
        /// <summary>
        /// Each station is the element's text, or null when that element is absent.
        /// </summary>
        [XmlElement("BeginRunoutSta")] public string BeginRunoutSta;
        [XmlElement("BeginRunoffSta")] public string BeginRunoffSta;
        [XmlElement("FullSuperSta")] public string FullSuperSta;
        [XmlElement("FullSuperelev")] public string FullSuperelev;
        [XmlElement("RunoffSta")] public string RunoffSta;
        [XmlElement("StartofRunoutSta")] public string StartofRunoutSta;
        [XmlElement("EndofRunoutSta")] public string EndofRunoutSta;
    }
}
