/*
 * Shows a checkable tree dialog inside AutoCAD with three modes: pick parts of a LandXML file to
 * import, pick design dictionaries from another DWG to import, or pick the active drawing's design
 * dictionaries to export. Each fill method builds the tree with _checker off and then turns it on,
 * so that from then on checking a node spreads its state to all of its descendants. In LandXML
 * import the parsed file is held in _data, and the checked subset is copied into _landXML. In
 * export the checked leaves become strings in _selData. In ELRILOR import the checked Xrecords are
 * handed to BellaVan.NOD.writeXRecord, and the alignment curves are copied into the current space.
 * The window title and _import decide which path the second toolbar button takes.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using LandXmlElems;
using ELRILOR;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Surface = LandXmlElems.Surface;
using Line = Autodesk.AutoCAD.DatabaseServices.Line;
using DialogResult = System.Windows.Forms.DialogResult;
using TreeNode = System.Windows.Forms.TreeNode;

namespace FendaDex
{
  /// <summary>
  /// Checkable tree dialog with three modes. The LandXML import mode is the default. Export mode
  /// comes from LandXML(false). ELRILOR import mode comes from LandXML("ELRILORData"). Later code
  /// tells the ELRILOR mode apart only by the window title, so Text must stay "ELRILOR data
  /// importer" in that mode.
  /// </summary>
  public class LandXML : Form
  {
    /// <summary>
    /// The single tree holds every mode's selection; all readers start at Nodes[0], so each fill
    /// method keeps exactly one root node.
    /// </summary>
    private TreeView treeView1;
    /// <summary>
    /// Whole LandXML document parsed by the load button; the import button copies checked parts out
    /// of it by matching node text to element names.
    /// </summary>
    private LandXmlElems.LandXML _data = new LandXmlElems.LandXML();
    
    /// <summary>
    /// Path of the last LandXML file loaded; it is set only after parsing succeeds.
    /// </summary>
    public string _fileName = "";
    /// <summary>
    /// When false, treeView1_AfterCheck and treeView1_NodeMouseClick return at once. Fill methods
    /// clear it while they check nodes in code, and the cascade handlers clear it while they set
    /// descendants, so each Checked change does not cascade again.
    /// </summary>
    public bool _checker = false;
    /// <summary>
    /// Result of a LandXML import: a new document holding only the checked points, surfaces and
    /// alignments. It is set just before DialogResult becomes OK.
    /// </summary>
    public LandXmlElems.LandXML _landXML = new LandXmlElems.LandXML();
    /// <summary>
    /// Export selection, one "Kind:Text:Name" string per checked leaf. DataForExport appends to it
    /// and never clears it.
    /// </summary>
    public List<string> _selData = new List<string>();
    /// <summary>
    /// False only in export mode; it decides what toolStripButton2 does and whether the context
    /// menu is attached.
    /// </summary>
    public bool _import = true;
    public bool busy = false;
    private ToolStrip toolStrip1;
    private ToolStripButton toolStripButton1;
    private ToolStripButton toolStripButton2;
    private ContextMenuStrip contextMenuStrip1;
    private ToolStripMenuItem addPointDataFileToolStripMenuItem;
    private IContainer components = null; 


    /// <summary>
    /// Export mode fills the tree from the active drawing's dictionaries, turns on label editing so
    /// that point groups added from the context menu can be renamed, and hides the load button
    /// because nothing is loaded from a file.
    /// </summary>
    public LandXML(bool import = true)
    {
      InitializeComponent();
      if (!import)
      {
        _import = false;
        toolStripButton1.Visible = false;
        toolStripButton2.Text = "Export selected";
        treeView1.LabelEdit = true;
        // Replaces the designer's placeholder tree, so the export lookups in DataForExport find
        // keys such as "Alignments" or "Surfaces" on the root's children.
        FillTreeViewWithProjectData(treeView1);
      }
    }

    /// <summary>
    /// Any tip other than "ELRILORData" leaves every designer default, including the "LandXML"
    /// title, so the dialog then behaves as a LandXML importer.
    /// </summary>
    public LandXML(string tip)
    {
      InitializeComponent();
      if (tip == "ELRILORData")
      {
        // Keeps the import path in toolStripButton2_Click; the title set below then routes it to
        // ImportELRILORData.
        _import = true;
        treeView1.ForeColor = Color.WhiteSmoke;
        treeView1.BackColor = Color.Black;
        treeView1.LineColor = Color.Yellow;
        Text = "ELRILOR data importer";
        toolStripButton1.Text = "Load ELRILOR design data";
        treeView1.LabelEdit = true;
        // Until a DWG is loaded, the tree shows the active drawing's own dictionaries, and its
        // root text is the active document's name.
        FillTreeViewWithProjectData(treeView1);
      }
    }

    /// <summary>
    /// Each elrilorData entry is laid out as [0] group name followed by its item names, for
    /// example {"ELRILOR_Alignments", "A1", "A2"}. A group with only [0] gets no children.
    /// </summary>
    public void FillTreeViewWithELRILORDesignData(string Name, List<string[]> elrilorData, TreeView tv)
    {
      // Clears the previous tree so Nodes[0] is this project root. Name is the source DWG path,
      // and toolStripButton2_Click later passes the root's Text to ImportELRILORData as the file
      // to read.
      tv.Nodes.Clear();
      TreeNode Node = tv.Nodes.Add(Name);
      Node.Checked = true;
      Node.ToolTipText = "Project name";

      foreach (var s in elrilorData)
      {
        // The group's key and text are both the dictionary key, such as "ELRILOR_Alignments".
        // ImportELRILORData looks the dictionary up by this text and compares it with
        // "ELRILOR_Alignments".
        var node = Node.Nodes.Add(s[0], s[0]);
        node.ToolTipText = "Design group"; 
        foreach (var n in s.Skip(1))
        {
          TreeNode tn = node.Nodes.Add(n, n);
          tn.ToolTipText = "Design item";
        }
      }
      // Turned off so that checking the nodes below does not trigger the cascade in
      // treeView1_AfterCheck for each one. The nested loops reach four levels under the root,
      // which is deeper than this two-level tree.
      _checker = false;
      tv.ExpandAll();
      treeView1.SelectedNode = Node;
      Node.Checked = true;
      foreach (TreeNode node1 in Node.Nodes)
      {
        node1.Checked = true;

        foreach (TreeNode node2 in node1.Nodes)
        {
          node2.Checked = true;

          foreach (TreeNode node3 in node2.Nodes)
          {
            node3.Checked = true;

            foreach (TreeNode node4 in node3.Nodes)
            {
              node4.Checked = true;
            }
          }
        }
      }
      // From here on, user checks cascade to descendants.
      _checker = true;
    }

    public void FillTreeViewWithlandXmlData(LandXmlElems.LandXML xmlData, TreeView tv)
    {
      tv.Nodes.Clear();
        // The root is labelled with the project name when the file has a Project element,
        // otherwise with the key and text "Project".
        TreeNode rootNode = xmlData.Project != null ? tv.Nodes.Add(xmlData.Project.Name) : tv.Nodes.Add("Project", "Project");
        rootNode.Checked = true;
        rootNode.ToolTipText = "Project name";
        if (xmlData.CgPoints != null)
        {
          // The key "CgPoints" is what toolStripButton2_Click finds with Find(..., false).
          // Checking this node imports all point groups together, whatever their children are set
          // to.
          TreeNode node = rootNode.Nodes.Add("CgPoints", "CgPoints"); 
          foreach (CgPoints d in xmlData.CgPoints)
          {
            // Point groups with an empty name show as "CgPoints", so several unnamed groups give
            // several children with the same label.
            string name = d.Name != "" ? d.Name : "CgPoints";
            node.Nodes.Add(name, name);
          }
        }
        if (xmlData.Surfaces != null)
        {
          TreeNode node = rootNode.Nodes.Add("Surfaces", "Surfaces");
          foreach (var s in xmlData.Surfaces.Surface)
          {
            // The surface's name is both key and label; the import matches the checked label back
            // to the first surface with that Name.
            TreeNode surfNode = node.Nodes.Add(s.Name, s.Name);
            surfNode.ToolTipText = "Surface name";
          }
        }
        if (xmlData.Alignments != null)
        {
          TreeNode node = rootNode.Nodes.Add("Alignments", "Alignments");
          foreach (var s in xmlData.Alignments.Alignment)
          {
            TreeNode alignNode = node.Nodes.Add(s.Name, s.Name);
            alignNode.ToolTipText = "Alignment";

            Profile profile = s.Profile;
            // A "Profile" node is added under every alignment, even one without a Profile element,
            // so the user can always see and uncheck it.
            TreeNode profileNode = alignNode.Nodes.Add("Profile", "Profile"); 
            if (profile != null)
            {
              List<ProfAlign> profAligns = profile.ProfAlign;
              foreach(ProfAlign p in profAligns)
              {
                TreeNode profAlign = profileNode.Nodes.Add(p.Name, p.Name);
                // The tooltip, not the label, marks this as a ProfAlign. The import uses the
                // tooltip to choose between the ProfAlign and ProfSurf lists, because both kinds
                // sit side by side under "Profile".
                profAlign.ToolTipText = "ProfAlign";
              }
              List<ProfSurf> profSurfs = profile.ProfSurf;

              foreach(ProfSurf ps in profSurfs)
              {
                TreeNode profSurf = profileNode.Nodes.Add(ps.Name, ps.Name);
                profSurf.ToolTipText = "ProfSurf";
              }
            }

            List<Superelevation> superelevation = s.Superelevation;
            if(superelevation != null)
            {
              // The node only marks that the alignment has superelevation data; the import copies
              // the whole list when this node is checked.
              TreeNode superNode = alignNode.Nodes.Add("Superelevation", "Superelevation");
            }
          }
        }

        _checker = false;
        tv.ExpandAll();
        treeView1.SelectedNode = rootNode;
        rootNode.Checked = true;
        foreach (TreeNode node1 in rootNode.Nodes)
        {
          node1.Checked = true;

          foreach (TreeNode node2 in node1.Nodes)
          {
            node2.Checked = true;

            foreach (TreeNode node3 in node2.Nodes)
            {
              node3.Checked = true;

              foreach (TreeNode node4 in node3.Nodes)
              {
                node4.Checked = true;
              }
            }
          }
        }
        _checker = true;
    }


    /// <summary>
    /// Lists the active drawing's ELRILOR_ and CECS_ named dictionaries as groups, each with its
    /// entries as leaves. Its keys match the ones DataForExport searches for.
    /// </summary>
    public void FillTreeViewWithProjectData(TreeView tv)
    {
     Document doc = Application.DocumentManager.MdiActiveDocument;
      tv.Nodes.Clear();
      // The root is labelled with the active document's name; DataForExport never reads the root
      // text, only its children.
      TreeNode rootNode = tv.Nodes.Add(doc.Name);
      rootNode.Checked = true;
      rootNode.ToolTipText = "Project name";

      List<string> elrilorDicts = GetELRILORDicts();

      foreach (var d in elrilorDicts)
      {
        // Only these five dictionary kinds are listed. The node key and label are the dictionary
        // name without its prefix ("ELRILOR_" or "CECS_").
        string kind = d.Substring(d.IndexOf('_') + 1);
        // For example "ELRILOR_ProfileAlignments" gives "ProfileAlignments" and "CECS_Surfaces"
        // gives "Surfaces"; any other kind, such as from "ELRILOR_Other", is left out of the tree.
        // An ELRILOR_ and a CECS_ dictionary of the same kind give two group nodes with the same
        // key.
        if((kind == "Alignments" || kind == "Profiles" || kind == "ProfileAlignments" || kind == "SuperelevationPattern") || kind == "Surfaces")
        {
          TreeNode dictsNode = rootNode.Nodes.Add(kind, kind);
          // Each string returned for the dictionary becomes a leaf, used as both key and label.
          List<string> dictXrecords = BellaVan.NOD.ListaOsovina(d);
          foreach (var x in dictXrecords)
          {
            TreeNode xNode = dictsNode.Nodes.Add(x, x);
          }
        }
      }
      _checker = false;
      tv.ExpandAll();
      treeView1.SelectedNode = rootNode;
      rootNode.Checked = true;
      foreach (TreeNode node1 in rootNode.Nodes)
      {
        node1.Checked = true;

        foreach (TreeNode node2 in node1.Nodes)
        {
          node2.Checked = true;

          foreach (TreeNode node3 in node2.Nodes)
          {
            node3.Checked = true;

            foreach (TreeNode node4 in node3.Nodes)
            {
              node4.Checked = true;
            }
          }
        }
      }
      _checker = true;
      // This tooltip goes on the export button: a profile is linked to an alignment when the
      // profile's name starts with the alignment's name, as the prefix match in DataForExport
      // does.
      toolStripButton2.ToolTipText = "Associate design categories to alignment by setting category name as alignment name, plus suffix!";
    }

    /// <summary>
    /// Returns the keys of the active drawing's named objects dictionary that start with "ELRILOR_"
    /// or "CECS_". The length checks keep each Substring in range and leave out a key that is only
    /// the prefix. The document is locked for the whole transaction. The transaction is never
    /// committed, so disposing it aborts it and the drawing is left as it was.
    /// </summary>
    List<string> GetELRILORDicts()
    {
      List<string> dictList = new List<string>();

      Document doc = Application.DocumentManager.MdiActiveDocument;
      Database db = doc.Database;
      DocumentLock docLock = doc.LockDocument();
        using (Transaction t = doc.TransactionManager.StartTransaction())
        {
          DBDictionary dictsDict = (DBDictionary)t.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
          foreach (DBDictionaryEntry item in dictsDict)
          {
              if ((item.Key.Length > 8 && item.Key.Substring(0, 8) == "ELRILOR_") || (item.Key.Length > 5 && item.Key.Substring(0, 5) == "CECS_"))
              {
                dictList.Add(item.Key);
              }
          }
        }
      // The lock is released only after the transaction's using block has ended.
      docLock.Dispose();
      return dictList;
    }

    private void LandXML_Load(object sender, EventArgs e)
    {
      // The "Add point data file" menu is attached only in export mode, so point groups can be
      // added only to an export selection.
      if(!_import)
        treeView1.ContextMenuStrip = contextMenuStrip1;
    }

    /// <summary>
    /// Loads the data source for the current mode: the title chooses the file prompt, and then the
    /// file's extension chooses how it is parsed. Both prompts return early on cancel without
    /// changing the tree.
    /// </summary>
    private void toolStripButton1_Click(object sender, EventArgs e)
    {
      Document doc = Application.DocumentManager.MdiActiveDocument;
      string fileFullPath = "";
      // load file
      if (Text == "ELRILOR data importer")
      {
        // select ELRILOR dwg file
        PromptOpenFileOptions fileDialog = new PromptOpenFileOptions("Select ELRILOR DWG project file:");
        fileDialog.Filter = "ELRILOR project dwg file (*.dwg)|*.dwg";
        PromptFileNameResult fileResult = doc.Editor.GetFileNameForOpen(fileDialog);
        if (fileResult.Status != PromptStatus.OK) return;
        fileFullPath = fileResult.StringResult;
      }
      else
      {
        PromptOpenFileOptions fileDialog = new PromptOpenFileOptions("Select LandXML file:");
        fileDialog.Filter = "LandXML data file (*.xml)|*.xml";
        PromptFileNameResult fileResult = doc.Editor.GetFileNameForOpen(fileDialog);
        if (fileResult.Status != PromptStatus.OK) return;
        fileFullPath = fileResult.StringResult;
      }

      // Compares the last three characters, lowercased; for example "survey.XML" gives "xml" and
      // goes to the LandXML parser, while any ".dwg" path goes to the drawing reader.
      if (fileFullPath.Substring(fileFullPath.Length - 3).ToLower() == "xml")
      {
        XmlDocument doc2 = new XmlDocument();
        try
        {
          // This load only checks that the XML is well-formed, so a malformed file shows its
          // parser message and leaves _data as it was.
          doc2.Load(fileFullPath);
        }
        catch (XmlException ex)
        {
          Application.ShowAlertDialog(ex.Message);
          return;
        }

        // Deserialization reads the file a second time through NamespaceIgnorantXmlTextReader, and
        // the result replaces _data in full.
        XmlSerializer ser = new XmlSerializer(typeof(LandXmlElems.LandXML));
        using (FileStream fs = File.Open(fileFullPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
        using (NamespaceIgnorantXmlTextReader xr = new NamespaceIgnorantXmlTextReader(fs))
        {
          _data = (LandXmlElems.LandXML)ser.Deserialize(xr);
        }

        _fileName = fileFullPath;

        // Rebuilds the tree from the new data, so any earlier selection is lost.
        FillTreeViewWithlandXmlData(_data, treeView1);
      }
      else
      {
        Cursor.Current = Cursors.WaitCursor;

        List<string[]> dictData = new List<string[]>();
        // A side database with no document: the DWG is read into memory without being opened in
        // the editor, and the using block disposes it when done.
        Database db = new Database(false, true);
        using (db)
        {
          try
          {
            // If reading fails the method returns before the wait cursor is reset.
            db.ReadDwgFile(fileFullPath, FileShare.ReadWrite, false, "");
          }
          catch (Exception) // file cant open
          {
            doc.Editor.WriteMessage("\nUnable to read drawing file.");
            return;
          }

          Transaction trans = db.TransactionManager.StartTransaction();
          using (trans)
          {
            BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord space = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
            DBDictionary NOD = trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary; // Pristupni tacker do NOD

            // Citanje i upis u treeview ELRILOR NOD bloka
            foreach (DBDictionaryEntry item in NOD)
            {
              // Uses the same prefix rule as GetELRILORDicts. Each matching dictionary gives one
              // string array, such as {"ELRILOR_Alignments", "A1", "A2"}.
              if ((item.Key.Length > 8 && item.Key.Substring(0, 8) == "ELRILOR_") || (item.Key.Length > 5 && item.Key.Substring(0, 5) == "CECS_"))
              {
                // Builds one dictData entry per matching dictionary: its key first, then its entry
                // keys, in the layout FillTreeViewWithELRILORDesignData expects.
                List<string> X = new List<string>();
                X.Add(item.Key);
                List<string> Y = new List<string>();

                if (NOD.Contains(item.Key))
                {
                  DBDictionary projectDict = trans.GetObject(NOD.GetAt(item.Key), OpenMode.ForRead) as DBDictionary;
                  foreach (DBDictionaryEntry entry in projectDict)
                  {
                    Y.Add(entry.Key);
                  }
                }

                foreach (string y in Y)
                {
                  X.Add(y);
                }
                dictData.Add(X.ToArray());
              }
            }
          }
        }
        // The DWG path becomes the root text; ImportELRILORData reads that same path again when
        // the user imports.
        FillTreeViewWithELRILORDesignData(fileFullPath, dictData, treeView1);
        Cursor.Current = Cursors.Default;
      }
    }

    /// <summary>
    /// Export mode records the selection and closes. Import mode chooses its path from the window
    /// title, so the title text and the compared literal must match.
    /// </summary>
    private void toolStripButton2_Click(object sender, EventArgs e)
    {
      if (!_import)
      {
        DataForExport();
        Close();
      }
      else
      {
        // In ELRILOR mode this is the DWG path set by the load button. If nothing was loaded, it
        // is the active document name written by FillTreeViewWithProjectData.
        string projectName = treeView1.Nodes[0].Text;

        string extension = projectName.Substring(Math.Max(0, projectName.Length - 3)).ToLower();
        if (Text == "ELRILOR data importer")
        {
          Hide();
          ImportELRILORData(projectName);
          base.Show();
          Close();
        }
        else
        {

          // import data from LandXML file
          TreeNodeCollection myNode = treeView1.Nodes[0].Nodes;
          // Each top-level group is looked up by key among the root's direct children only; a
          // missing group gives null and is skipped below.
          TreeNode[] pointsNode = myNode.Find("CgPoints", false);
          TreeNode pNode = (pointsNode.Length != 0) ? pointsNode[0] : null;
          TreeNode[] surfsNode = myNode.Find("Surfaces", false);
          TreeNode surNode = (surfsNode.Length != 0) ? surfsNode[0] : null;
          TreeNode[] alignNode = myNode.Find("Alignments", false);
          TreeNode alNode = (alignNode.Length != 0) ? alignNode[0] : null;

          var nodeTree = GetNodeTree(treeView1.Nodes[0]);

          LandXmlElems.LandXML myData = new LandXmlElems.LandXML();
          if (pNode != null && pNode.Checked == true)
          {
              // Point groups are taken as the whole list, shared with _data rather than filtered
              // by child checks.
              myData.CgPoints = _data.CgPoints;
          }

          if (surNode != null && surNode.Checked == true)
          {
            foreach (TreeNode node in surNode.Nodes)
            {
              if (node.Checked == true)
              {
                  // Matches by label; if the LandXML has two surfaces with the same name, only the
                  // first is imported, once for each checked node with that name.
                  Surface srfc = _data.Surfaces.Surface.Find(x => x.Name == node.Text);
                  if (srfc != null)
                  {
                    if (myData.Surfaces == null)
                    {
                      myData.Surfaces = new Surfaces();
                      myData.Surfaces.Surface = new List<Surface>();
                    }

                    myData.Surfaces.Surface.Add(srfc);
                  }
              }
            }
          }

          if (alNode != null && alNode.Checked == true)
          {
            foreach (TreeNode node in alNode.Nodes)
            {
              if (node.Checked == true)
              {
                if(myData.Alignments == null)
                {
                  myData.Alignments = new Alignments();
                  myData.Alignments.Alignment = new List<Alignment>();
                }

                // A new Alignment carries only the name, geometry, start station, length and
                // description. Profile and superelevation are added only when their child nodes
                // are checked, so unchecking them leaves those members unset.
                Alignment align = new Alignment();
                align.Name = node.Text;
                Alignment lndAl = _data.Alignments.Alignment.Find(x => x.Name == node.Text);
                align.CoordGeom = lndAl.CoordGeom;
                align.StaStart = lndAl.StaStart;
                align.Length = lndAl.Length;
                align.Desc = lndAl.Desc;
                foreach (TreeNode node1 in node.Nodes)
                {
                  if (node1.Text == "Superelevation" && node1.Checked == true)
                  {
                    align.Superelevation = _data.Alignments.Alignment.Find(x => x.Name == align.Name).Superelevation;
                  }
                  else if (node1.Text == "Profile" && node1.Checked == true)
                  {
                    // A Profile node that is checked but has no checked children still gives an
                    // empty Profile whose ProfAlign and ProfSurf lists stay null.
                    Profile profile = new Profile();
                    foreach (TreeNode pnode in node1.Nodes)
                    {
                      if(pnode.ToolTipText == "ProfAlign" && pnode.Checked == true)
                      {
                        if (profile.ProfAlign == null)
                          profile.ProfAlign = new List<ProfAlign>();
                          
                        // The element is found by label in the source alignment's profile; the
                        // tooltip set in FillTreeViewWithlandXmlData decides which list to search.
                        ProfAlign pa = lndAl.Profile.ProfAlign.Find(x => x.Name == pnode.Text);
                        profile.ProfAlign.Add(pa);
                      }
                      else if(pnode.ToolTipText == "ProfSurf" && pnode.Checked == true)
                      {
                        if (profile.ProfSurf == null)
                          profile.ProfSurf = new List<ProfSurf>();
                          
                        ProfSurf pa = lndAl.Profile.ProfSurf.Find(x => x.Name == pnode.Text);
                        profile.ProfSurf.Add(pa);
                      }
                    }
                    align.Profile = profile;
                  }
                }
                myData.Alignments.Alignment.Add(align);
              }
            }
          }

          _landXML = myData;
          // Setting DialogResult to OK marks success before the form closes; the filtered data is
          // left in _landXML for the caller.
          DialogResult = DialogResult.OK;
          Close();
        }
      }
    }

    /// <summary>
    /// Reads the chosen DWG into a side database and collects one tuple per checked item:
    /// dictionary name, item name and a new Xrecord holding the source data. For ELRILOR_Alignments
    /// items it also copies the referenced curves. After the side transaction ends, each tuple is
    /// written out; alignment curves are appended to the current space, grouped, and their Xrecord
    /// is rebuilt to point at the copies.
    /// </summary>
    private void ImportELRILORData(string fileName)
    {
      Cursor.Current = Cursors.WaitCursor;
      Document doc = Application.DocumentManager.MdiActiveDocument;
      // The active document stays locked while entities, groups and Xrecords are added to it; the
      // lock is released on both the read-failure return and the normal exit.
      DocumentLock docLock = doc.LockDocument();
      // Set once and never changed, so the alignment-copy branches always run.
      string overW = "Yes";
      List<string[]> dictData = new List<string[]>();
      Database db = new Database(false, true);
      using (db)
      {
        try
        {
          db.ReadDwgFile(fileName, FileShare.ReadWrite, false, "");
        }
        catch (Exception) // file cant open
        {
          doc.Editor.WriteMessage("\nUnable to read drawing file.");
          docLock.Dispose();
          Cursor.Current = Cursors.Default;
          return;
        }


        // save list of ELRILOR dict names and corresponding Xrecords data
        List<Tuple<string, string, Xrecord>> xrecData = new List<Tuple<string, string, Xrecord>>(); 
        // ovo je lista each Alignment-a u listi
        // svaki clan sadrzi DBObject-e za tu alignment (arc, line itd)
        List<DBObject[]> dbObjects = new List<DBObject[]>();

        Transaction trans = db.TransactionManager.StartTransaction();
        using (trans)
        {
          BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForWrite) as BlockTable;
          BlockTableRecord space = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
          DBDictionary NOD = trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary; // Pristupni tacker do NOD
          foreach(TreeNode node in treeView1.Nodes[0].Nodes)
          {
            if(node.Checked == true)
            {
              string dictName = node.Text;
              foreach(TreeNode subnode in node.Nodes)
              {
                if(subnode.Checked == true)
                {
                  try
                  {
                    // kopiranje ELRILOR dict i Xrecord data
                    DBDictionary dict = (DBDictionary)trans.GetObject(NOD.GetAt(dictName), OpenMode.ForRead);
                    Xrecord xrec = (Xrecord)trans.GetObject(dict.GetAt(subnode.Text), OpenMode.ForWrite) as Xrecord;
                    Xrecord xrecNew = new Xrecord();
                    if (xrec.Data != null)
                      xrecNew.Data = xrec.Data;
                    xrecData.Add(new Tuple<string, string, Xrecord>(dictName, subnode.Text, xrecNew));
                  }
                  catch (Exception) { }
                  
                  // kopiranje samo ako je izabrano overwrite i ako je Alignments dict izabran
                  if (overW == "Yes")
                  {
                    if (dictName == "ELRILOR_Alignments")
                    {
                      // copy reg app
                      RalveTro.PlanCommand.AddRegAppTableRecord("DUCKPLAN");
                      List<DBObject> objectList = new List<DBObject>();
                      // The first two values are the category code and name; the rest come in
                      // groups of four, each group starting with a curve handle. For example, 10
                      // values give 8 after Skip(2): two curves, read at i = 0 and i = 4.
                      TypedValue[] objectCodeValue = (xrecData.Last().Item3.Data.AsArray()).Skip(2).ToArray(); // this dict should be last one in list
                      for (int i = 0; i < objectCodeValue.Length; i++)
                      {
                        string handleStr = ((object)objectCodeValue[i].Value).ToString(); // this is object codes
                        // The handle is stored as hexadecimal text, so for example "2A3" parses to
                        // 675.
                        long handleInt = Convert.ToInt64(handleStr, 16);
                        Handle h = new Handle(handleInt);
                        int copiedBefore = objectList.Count;
                        try
                        {
                          // Resolves the handle in the side database; an unknown handle throws and
                          // the catch below leaves this group without a copy.
                          ObjectId id = db.GetObjectId(false, h, 0); // Obtains object ids from handle.      
                          Entity ent = trans.GetObject(id, OpenMode.ForRead) as Entity;
                          Type line = typeof(Line);
                          Type arc = typeof(Arc);
                          Type polyline = typeof(Polyline);
                          // Exact type comparison: only Line, Arc and Polyline objects are copied,
                          // not types derived from them. Any other entity also leaves the group
                          // without a copy.
                          if (ent.GetType() == line)
                          {
                            objectList.Add(new Line((ent as Line).StartPoint, (ent as Line).EndPoint));
                          }
                          else if (ent.GetType() == arc)
                          {
                            // The copy keeps the centre, radius and angles but uses the Z axis as
                            // its normal whatever the source arc's normal was.
                            objectList.Add(new Arc((ent as Arc).Center, Vector3d.ZAxis, (ent as Arc).Radius, (ent as Arc).StartAngle, (ent as Arc).EndAngle));
                          }
                          else if (ent.GetType() == polyline)
                          {
                            List<Point3d> pointList = new List<Point3d>(); // polyline points
                            for (int p = 0; p < (ent as Polyline).NumberOfVertices; p++)
                            {
                              Polyline polyTemp = ent as Polyline;
                              pointList.Add(polyTemp.GetPoint3dAt(p));
                            }

                            Polyline pl = new Polyline();
                            for (int p = 0; p < pointList.Count; p++)
                            {
                              // Vertices are added with zero bulge and zero widths, and only X and
                              // Y are kept; the source's XData is then attached to the copy.
                              pl.AddVertexAt(p, new Point2d(pointList[p].X, pointList[p].Y), 0.0, 0.0, 0.0);
                            }
                            pl.XData = (ent as Polyline).XData;
                            objectList.Add(pl);
                          }
                        }
                        catch (Exception) { }
                        // This placeholder matters because the rebuild below finds each group's
                        // copy with index i / 4.
                        if (objectList.Count == copiedBefore)
                          objectList.Add(null); // keeps one entry per group of four
                        // With the loop's own increment, i moves four places per pass, one full
                        // group.
                        i++;
                        i++;
                        i++;
                      }
                      // Appended even when every group failed, so the list stays paired with this
                      // item's tuple.
                      dbObjects.Add(objectList.ToArray());
                    }
                  }
                }
              }
            }
          }
        }

        // Runs after the side transaction is disposed; the copied entities are new objects not yet
        // in any database, so they can be appended to the active drawing.
        foreach(var xrec in xrecData)
        {
          if(xrec.Item1 == "ELRILOR_Alignments" && overW == "Yes")
          {
            // With no curve list left for this item, its Xrecord is not written at all.
            if(dbObjects.Count == 0) // no selected objects for this dict
            {
              continue;
            }
            List<Handle> copiedCurvesHandles = new List<Handle>();
            // 1. adding objects to active space
            using (Transaction myT = doc.Database.TransactionManager.StartTransaction())
            {
              // Add the new object to the block table record and the transaction
              BlockTableRecord btr = (BlockTableRecord)myT.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
              ObjectIdCollection acArradd = new ObjectIdCollection();
              foreach (DBObject dbo in dbObjects.First())
              { 
                // A failed copy records Handle(0), so this list keeps one entry per group of four
                // and the rebuild can skip that group.
                if (dbo == null) { copiedCurvesHandles.Add(new Handle(0)); continue; }
                ObjectId id = btr.AppendEntity((Entity)dbo);
                acArradd.Add(id);
                myT.AddNewlyCreatedDBObject(dbo, true);
                copiedCurvesHandles.Add(id.Handle); // collecting handles for xrec global use
              }

              // 2. adding group
              string groupName = "CS__Alignment" + ";Name=" + xrec.Item2;
              DBDictionary groupDict = (DBDictionary)myT.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);
              Group group = new Group(groupName, true);
              // The new group is stored under "*" in the active drawing's group dictionary, and
              // the copied curves are added to it.
              groupDict.SetAt("*", group);
              group.Append(acArradd);
              myT.AddNewlyCreatedDBObject(group, true);

              // 3.reg app
              string reg = "CS_Alignment";
              string layer = "CENTERLINE";
              // The application name is registered before the XData below uses it as the first
              // value; AutoCAD needs the name in the RegApp table before XData can carry it.
              RalveTro.PlanCommand.AddRegAppTableRecord(reg);
              using (ResultBuffer rb = new ResultBuffer())
              {
                rb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, reg));
                rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, layer));
                rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, xrec.Item2));
                // The group's XData carries the app name, the "CENTERLINE" text and the alignment
                // item name.
                group.XData = rb; // list of tyed values
              }

              myT.Commit();
            }

            // 4. adding xrec
            ResultBuffer rbXrec = new ResultBuffer();
            rbXrec.Add(xrec.Item3.Data.AsArray()[0]); // catCode
            rbXrec.Add(xrec.Item3.Data.AsArray()[1]); // catName
            TypedValue[] xrecTypedValues = (xrec.Item3.Data.AsArray()).Skip(2).ToArray(); // CurvesList
            // Rebuilds each group with the new curve's handle in place of the old one. For
            // example, with two groups and the first copy failed, copiedCurvesHandles is {0, h2}.
            // At i = 0 the group is skipped and i reaches 4, where h2 and values 5, 6 and 7 are
            // written.
            for (int i = 0; i < xrecTypedValues.Length; i++)
            {
              if (copiedCurvesHandles[i / 4].Value == 0) { i += 3; continue; } // curve not copied
              rbXrec.Add(new TypedValue((int)DxfCode.SoftPointerId, copiedCurvesHandles[i / 4])); // CurveObjD
              i++;
              rbXrec.Add(xrecTypedValues[i]);
              i++;
              rbXrec.Add(xrecTypedValues[i]);
              i++;
              rbXrec.Add(xrecTypedValues[i]);
            }
            // The rebuilt Xrecord, not the copied source data, is written for alignment items.
            BellaVan.NOD.writeXRecord(xrec.Item1, xrec.Item2, rbXrec);
            rbXrec.Dispose();
            dbObjects.RemoveAt(0); // remove to keep list synced. dbObjects remove the first list after each xrecording
          }
          else
          {
            // Items from every other dictionary are written with their source data unchanged.
            BellaVan.NOD.writeXRecord(xrec.Item1, xrec.Item2, xrec.Item3.Data);
          }
        }
        docLock.Dispose();
        Cursor.Current = Cursors.Default;
      }
    }


    /// <summary>
    /// Turns each checked leaf under the known top-level groups into "Kind:Text:Name". For point
    /// groups added from the context menu, Text is the edited group name and Name is the data file
    /// path; for dictionary items both are the entry key, as in "Alignment:A1:A1". Leaves count
    /// only when their group node is checked too.
    /// </summary>
    private void DataForExport()
    {
      TreeNodeCollection myNode = treeView1.Nodes[0].Nodes;
      TreeNode[] pointsNode = myNode.Find("CgPoints", false);
      TreeNode pNode = (pointsNode.Length != 0) ? pointsNode[0] : null;
      TreeNode[] surfsNode = myNode.Find("Surfaces", false);
      TreeNode surNode = (surfsNode.Length != 0) ? surfsNode[0] : null;
      TreeNode[] alignNode = myNode.Find("Alignments", false);
      TreeNode alNode = (alignNode.Length != 0) ? alignNode[0] : null;
      TreeNode[] profileNode = myNode.Find("Profiles", false);
      TreeNode proNode = (profileNode.Length != 0) ? profileNode[0] : null;
      TreeNode[] profAlignNode = myNode.Find("ProfileAlignments", false);
      TreeNode profAlignment = (profAlignNode.Length != 0) ? profAlignNode[0] : null;
      TreeNode[] superElevNode = myNode.Find("SuperelevationPattern", false);
      TreeNode superelevation = (superElevNode.Length != 0) ? superElevNode[0] : null;

      if (pNode != null && pNode.Checked == true)
      {
        foreach (TreeNode node in pNode.Nodes)
        {
          if (node.Checked == true)
          {
            _selData.Add("PointGroup:" + node.Text + ":" + node.Name);
          }
        }
      }
      if (surNode != null && surNode.Checked == true)
      {
        foreach (TreeNode node in surNode.Nodes)
        {
          if (node.Checked == true)
          {
            _selData.Add("Surface:" + node.Text + ":" + node.Name);
          }
        }
      }

      if (alNode != null && alNode.Checked == true)
      {
        foreach (TreeNode node in alNode.Nodes)
        {
          if (node.Checked == true)
          {
            _selData.Add("Alignment:" + node.Text + ":" + node.Name);
          }
        }
      }

      if (proNode != null && proNode.Checked == true)
      {
        foreach (TreeNode node in proNode.Nodes)
        {
          if (node.Checked == true)
          {
            _selData.Add("Profile:" + node.Text + ":" + node.Name);
          }
        }
      }

      if (profAlignment != null && profAlignment.Checked == true)
      {
        foreach (TreeNode node in profAlignment.Nodes)
        {
          if (node.Checked == true)
          {
            _selData.Add("ProfileAlignment:" + node.Text + ":" + node.Name);
          }
        }
      }

      if (superelevation != null && superelevation.Checked == true)
      {
        foreach (TreeNode node in superelevation.Nodes)
        {
          if (node.Checked == true)
          {
            _selData.Add("Superelevation:" + node.Text + ":" + node.Name);
          }
        }
      }

      // Duck data export selcted info
      List<string> designCats = new List<string>();
      // Collects the selected alignment names, then searches them for each selected profile by
      // prefix; for example profile "A1_top" starts with "A1" and matches index 0.
      foreach(string s in _selData)
      {
        
        if(s.Split(':')[0] == "Alignment")
          designCats.Add(s.Split(':')[1]);
        if (s.Split(':')[0] == "Profile")
        {
          string assocName = s.Split(':')[1];
          int index = designCats.FindIndex(x => assocName.StartsWith(x));
          if (index == -1)
          {
            continue;
          }
        }
      }

      // DialogResult is set here, and the caller of this method closes the form afterwards.
      DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Selecting a node pushes its checked state down to all its descendants; the finally block
    /// clears busy even if that throws.
    /// </summary>
    private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
    {
      try
      {
        checkNodes(e.Node, e.Node.Checked);
      }
      finally
      {
        busy = false;
      }
    }

    /// <summary>
    /// Sets every descendant, depth first, to the given state. Each change raises AfterCheck, which
    /// returns at once whenever _checker is false.
    /// </summary>
    private void checkNodes(TreeNode node, bool check)
    {
      foreach (TreeNode child in node.Nodes)
      {
        child.Checked = check;
        checkNodes(child, check);
      }
    }

    /// <summary>
    /// Returns all descendants of node in preorder, without node itself; for a node with children A
    /// (child a1) and B, the result is [A, a1, B]. An empty list means a leaf.
    /// </summary>
    public List<TreeNode> GetNodeTree(TreeNode node)
    {
      List<TreeNode> tnList = new List<TreeNode>();
      foreach (TreeNode sub in node.Nodes)
      {
        tnList.Add(sub);
        tnList.AddRange(GetNodeTree(sub));
      }
      return tnList;
    }

    private void toolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
    {

    }

    /// <summary>
    /// Cascades a user's check to the whole subtree; _checker is turned off for the duration so
    /// each descendant's own AfterCheck returns at once.
    /// </summary>
    private void treeView1_AfterCheck(object sender, TreeViewEventArgs e)
    {
      if (!_checker) return;
      TreeNode parentNode = e.Node;
      if (parentNode == null) return;
      bool isChecked = parentNode.Checked;
      List<TreeNode> tn = GetNodeTree(parentNode);
      _checker = false;
      foreach (TreeNode item in tn)
      {
        item.Checked = isChecked;
      }
      _checker = true;
    }

    /// <summary>
    /// Asks for a point format and a point file, reports the point count read, and adds a point
    /// group leaf under "CgPoints", creating that group first when no node with that key exists
    /// anywhere in the tree.
    /// </summary>
    private void addPointDataFileToolStripMenuItem_Click(object sender, EventArgs e)
    {
      Document doc = Application.DocumentManager.MdiActiveDocument;
      // select data format
      COGOPointData pdf = new COGOPointData();
      DialogResult dr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(pdf);

      PromptOpenFileOptions pZOpts = new PromptOpenFileOptions("Select file with points coordinate data");
      pZOpts.Filter = "All point data file formats (*.dat,*.txt,*.csv,*.xyz) |*.dat;*.txt;*.csv;*.xyz|Point data file (*.dat) |*.dat";
      PromptFileNameResult pZRes = doc.Editor.GetFileNameForOpen(pZOpts);
      // Only Cancel stops here; any other non-OK status goes on with whatever path the prompt
      // returned.
      if (pZRes.Status == PromptStatus.Cancel) return;

      // The format and delimiter chosen in the COGOPointData dialog drive the parse; the points
      // read are only counted here.
      List<Tuple<string, Point3d, string>> surfaceData = LorraLix.SurfaceCmd.ReadDATFile(pZRes.StringResult, pdf._format, new[] { pdf._delimiter });
      doc.Editor.WriteMessage("\n{0} points found in selected file!", surfaceData.Count);

      if (treeView1.Nodes.Find("CgPoints", true).Length == 0)
      {
        // Inserted first under the root with the key "CgPoints", which is the key DataForExport
        // finds on the root's children.
        TreeNode pNode = treeView1.Nodes[0].Nodes.Insert(0 ,"CgPoints", "CgPoints");
        pNode.Checked = true;
        // The node key stores the file path, while the label is placeholder text the user is put
        // straight into editing; label editing works because export mode turned LabelEdit on.
        TreeNode nd = pNode.Nodes.Add(pZRes.StringResult, "Enter point group name");
        nd.Checked = true;
        pNode.Expand();
        nd.BeginEdit();
      }
      else
      {
        // The first "CgPoints" node found anywhere in the tree gets the new group.
        TreeNode pNode = treeView1.Nodes.Find("CgPoints", true)[0];
        TreeNode nd = pNode.Nodes.Add(pZRes.StringResult, "Enter point group name");
        nd.Checked = true;
        pNode.Expand();
        nd.BeginEdit();
      }
    }

    /// <summary>
    /// Applies the same subtree cascade as treeView1_AfterCheck on any mouse click on a node, using
    /// the node's checked state at the time of the click.
    /// </summary>
    private void treeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      if (!_checker) return;
      TreeNode parentNode = e.Node;
      if (parentNode == null) return;
      bool isChecked = parentNode.Checked;
      List<TreeNode> tn = GetNodeTree(parentNode);
      _checker = false;
      foreach (TreeNode item in tn)
      {
        item.Checked = isChecked;
      }
      _checker = true;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.Windows.Forms.TreeNode treeNodePoints = new System.Windows.Forms.TreeNode("COGO Points");
      System.Windows.Forms.TreeNode treeNodeSurfaces = new System.Windows.Forms.TreeNode("Surfaces");
      System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("CL geometry");
      System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Profile alignment");
      System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Surface profile");
      System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Superelevation");
      System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Alignment", new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3,
            treeNode4});
      System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Alignments", new System.Windows.Forms.TreeNode[] {
            treeNode5});
      System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Project", new System.Windows.Forms.TreeNode[] {
            treeNodePoints,
            treeNodeSurfaces,
            treeNode6});
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LandXML));
      this.treeView1 = new System.Windows.Forms.TreeView();
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
      this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
      this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.addPointDataFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStrip1.SuspendLayout();
      this.contextMenuStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // treeView1
      // 
      this.treeView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.treeView1.CheckBoxes = true;
      this.treeView1.HotTracking = true;
      this.treeView1.LineColor = System.Drawing.Color.Red;
      this.treeView1.Location = new System.Drawing.Point(12, 27);
      this.treeView1.Name = "treeView1";
      treeNodePoints.Name = "NodePoints";
      treeNodePoints.Text = "COGO Points";
      treeNodeSurfaces.Name = "NodeSurfaces";
      treeNodeSurfaces.Text = "Surfaces";
      treeNode1.Name = "Node";
      treeNode1.Text = "CL geometry";
      treeNode2.Name = "Node3";
      treeNode2.Text = "Profile alignment";
      treeNode3.Name = "Node4";
      treeNode3.Text = "Surface profile";
      treeNode4.Name = "Node5";
      treeNode4.Text = "Superelevation";
      treeNode5.Name = "NodeAlignment";
      treeNode5.Text = "Alignment";
      treeNode6.Name = "NodeAlignments";
      treeNode6.Text = "Alignments";
      treeNode7.Checked = true;
      treeNode7.Name = "Node0";
      treeNode7.Text = "Project";
      treeNode7.ToolTipText = "Project name";
      this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode7});
      this.treeView1.ShowNodeToolTips = true;
      this.treeView1.Size = new System.Drawing.Size(232, 525);
      this.treeView1.TabIndex = 0;
      this.treeView1.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterCheck);
      this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
      this.treeView1.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView1_NodeMouseClick);
      // 
      // toolStrip1
      // 
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton1,
            this.toolStripButton2});
      this.toolStrip1.Location = new System.Drawing.Point(0, 0);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new System.Drawing.Size(256, 25);
      this.toolStrip1.TabIndex = 3;
      this.toolStrip1.Text = "toolStrip1";
      this.toolStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip1_ItemClicked);
      // 
      // toolStripButton1
      // 
      this.toolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton1.Image")));
      this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButton1.Name = "toolStripButton1";
      this.toolStripButton1.Size = new System.Drawing.Size(125, 22);
      this.toolStripButton1.Text = "Load LandXML file";
      this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
      // 
      // toolStripButton2
      // 
      this.toolStripButton2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton2.Image")));
      this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButton2.Name = "toolStripButton2";
      this.toolStripButton2.Size = new System.Drawing.Size(109, 22);
      this.toolStripButton2.Text = "Import selected";
      this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click);
      // 
      // contextMenuStrip1
      // 
      this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addPointDataFileToolStripMenuItem});
      this.contextMenuStrip1.Name = "contextMenuStrip1";
      this.contextMenuStrip1.Size = new System.Drawing.Size(173, 26);
      // 
      // addPointDataFileToolStripMenuItem
      // 
      this.addPointDataFileToolStripMenuItem.Name = "addPointDataFileToolStripMenuItem";
      this.addPointDataFileToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
      this.addPointDataFileToolStripMenuItem.Text = "Add point data file";
      this.addPointDataFileToolStripMenuItem.Click += new System.EventHandler(this.addPointDataFileToolStripMenuItem_Click);
      // 
      // LandXML
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(256, 564);
      this.Controls.Add(this.toolStrip1);
      this.Controls.Add(this.treeView1);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.Name = "LandXML";
      this.Text = "LandXML";
      this.Load += new System.EventHandler(this.LandXML_Load);
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.contextMenuStrip1.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

  }
}
