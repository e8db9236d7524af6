/*
 * Two command routines that label the elements of a chosen alignment in the active drawing. Each
 * opens a selection dialog for the alignment name, reads its settings from the AutoCAD USER*
 * system variables, and offers a Settings loop that re-prompts and writes each answer back to
 * those variables until the user picks Label. Both then add the "1:1000 (ELRILOR_Plan)" annotation
 * scale if the drawing lacks it, and pass the name and settings to CSAlignment. LabelHclElements
 * labels radii and spirals. LabelElementPoints labels element points using prefixes kept in the
 * registry, saves those prefixes first, and holds a document lock around the labelling call. Both
 * share USERR1 as the text height.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Aeco = Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace RalveTro
{
    public partial class PlanCommand
    {
        public static void LabelHclElements()
        {
            Document dmMain = Application.DocumentManager.MdiActiveDocument;
            Editor oEditor = dmMain.Editor;
            // choose alignment
            BellaVan.SelectDesignItem oForm = new BellaVan.SelectDesignItem("ELRILOR_Alignments", false);
            oForm.Text = "Select alignment";
            // Any result other than OK, such as closing the dialog, ends the command before any
            // setting is read or any prompt is shown.
            DialogResult diares = Application.ShowModalDialog(null, oForm, true);
            if (diares != DialogResult.OK)
            { return; }
            string strName = oForm.strResult;
            // settings
            double dblTerrHt = double.Parse(Application.GetSystemVariable("USERR1").ToString());
            int prec = int.Parse(Application.GetSystemVariable("USERI4").ToString());
            double dblScale = (dblTerrHt != 0) ? dblTerrHt : 2.5;
            int intPrec = prec;
            string radPrefix = (Application.GetSystemVariable("USERS1").ToString());
            string paramPrefix = (Application.GetSystemVariable("USERS2").ToString());
            string lengthPrefix = (Application.GetSystemVariable("USERS3").ToString());
            // USERI5 = 1 means spirals are labelled with their parameter. Any other value means
            // they are labelled with their length. The Settings loop writes 1 or 0 here.
            bool bnLength = int.Parse(Application.GetSystemVariable("USERI5").ToString()) == 1;

            string str_Radius_prefix = radPrefix;
            string str_spiral_para_prefix = paramPrefix;
            string str_spiral_length_prefix = lengthPrefix;
            // This fixed "R=" is passed through to CSAlignment unchanged. No prompt in this
            // routine alters it.
            string str_spiral_para_length = "R=";

            // The current settings are echoed before the option prompt. The user can then decide
            // whether to enter Settings.
            oEditor.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", dblScale, intPrec);
            if (bnLength) { oEditor.WriteMessage("\nRadius prefix:\"" + str_Radius_prefix + "\"\t Spiral parameter prefix \"" + str_spiral_para_prefix + "\""); ; }
            else { oEditor.WriteMessage("\nRadius prefix:\"" + str_Radius_prefix + "\"\t Spiral length prefix \"" + str_spiral_length_prefix + "\""); }

            // get annotation scale
            Database dbMain = dmMain.Database;
            ObjectContextManager ocm = dbMain.ObjectContextManager;
            // The annotation scale collection is fetched here. It is only used after the settings
            // loop, where the plan scale is added if missing.
            ObjectContextCollection occ = ocm.GetContextCollection("ACDB_ANNOTATIONSCALES");

            // options
            PromptKeywordOptions pPtOptions = new PromptKeywordOptions("\nChoose option");
            pPtOptions.Keywords.Add("Settings");
            pPtOptions.Keywords.Add("Label");
            // Label is the default, so pressing Enter skips the Settings loop and labels with the
            // stored values.
            pPtOptions.Keywords.Default = "Label";

            PromptResult pPtRes = dmMain.Editor.GetKeywords(pPtOptions);
            if (pPtRes.Status != PromptStatus.OK)
            { return; }
            string strOption = pPtRes.StringResult;
            // Each pass re-prompts every setting and saves it to its system variable at once. If
            // the user cancels partway, the command returns without labelling, but the values
            // already saved stay in the drawing session.
            while (strOption == "Settings")
            {
                // scale
                PromptDoubleOptions pPtDbleOpt = new PromptDoubleOptions("\nText height");
                pPtDbleOpt.DefaultValue = dblScale;
                pPtDbleOpt.UseDefaultValue = true;
                pPtDbleOpt.AllowNegative = false;
                // Negative and zero heights are refused, so the height stays positive. Precision,
                // on the next prompt, allows zero but not negative values.
                pPtDbleOpt.AllowZero = false;

                PromptDoubleResult pPtDblRes = dmMain.Editor.GetDouble(pPtDbleOpt);
                if (pPtDblRes.Status != PromptStatus.OK)
                { return; }
                dblScale = pPtDblRes.Value;
                // This is written back so the next run's read of USERR1 starts from this value.
                Application.SetSystemVariable("USERR1", dblScale);

                // decimal precision
                PromptIntegerOptions pPtIntOpts = new PromptIntegerOptions("\nDecimal precision");
                pPtIntOpts.DefaultValue = intPrec;
                pPtIntOpts.UseDefaultValue = true;
                pPtIntOpts.AllowNegative = false;
                PromptIntegerResult pPtIntRes = dmMain.Editor.GetInteger(pPtIntOpts);
                if (pPtIntRes.Status != PromptStatus.OK) { return; }
                intPrec = pPtIntRes.Value;
                Application.SetSystemVariable("USERI4", intPrec);

                // radius 
                PromptStringOptions pPtStrRad = new PromptStringOptions("\nEnter prefix for radius");
                pPtStrRad.DefaultValue = str_Radius_prefix;
                pPtStrRad.UseDefaultValue = true;
                PromptResult pPtRes2 = oEditor.GetString(pPtStrRad);
                if (pPtRes2.Status != PromptStatus.OK) { return; }
                str_Radius_prefix = pPtRes2.StringResult;
                Application.SetSystemVariable("USERS1", str_Radius_prefix);

                // spirals
                PromptKeywordOptions pPtKeyOpts0 = new PromptKeywordOptions("\nSpiral label");
                pPtKeyOpts0.Keywords.Add("A parameter");
                pPtKeyOpts0.Keywords.Add("Length");
                pPtKeyOpts0.Keywords.Default = "A parameter";
                PromptResult pPtKeyRes = dmMain.Editor.GetKeywords(pPtKeyOpts0);
                if (pPtKeyRes.Status != PromptStatus.OK) { return; }
                // bnLength becomes true for any answer other than "Length", which includes the
                // default "A parameter". Only the prefix matching that choice is prompted and
                // saved. The other prefix keeps its stored value.
                bnLength = pPtKeyRes.StringResult != "Length";

                if (bnLength)
                {
                    Application.SetSystemVariable("USERI5", 1);
                    PromptStringOptions pPtStrKeyOpts3 = new PromptStringOptions("\nEnter prefix for spiral parameter");
                    pPtStrKeyOpts3.DefaultValue = str_spiral_para_prefix;
                    pPtStrKeyOpts3.UseDefaultValue = true;
                    pPtRes2 = oEditor.GetString(pPtStrKeyOpts3);
                    if (pPtRes2.Status != PromptStatus.OK) { return; }
                    str_spiral_para_prefix = pPtRes2.StringResult;
                    Application.SetSystemVariable("USERS2", str_spiral_para_prefix);
                }
                else
                {
                    Application.SetSystemVariable("USERI5", 0);
                    PromptStringOptions pPtStrKeyOpts3 = new PromptStringOptions("\nEnter prefix for spiral length");
                    pPtStrKeyOpts3.DefaultValue = str_spiral_length_prefix;
                    pPtStrKeyOpts3.UseDefaultValue = true;
                    pPtRes2 = oEditor.GetString(pPtStrKeyOpts3);
                    if (pPtRes2.Status != PromptStatus.OK) { return; }
                    str_spiral_length_prefix = pPtRes2.StringResult;
                    Application.SetSystemVariable("USERS3", str_spiral_length_prefix);
                }

                // The updated settings are echoed so the user can check them before choosing
                // Settings again or Label.
                oEditor.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", dblScale, intPrec);
                if (bnLength) { oEditor.WriteMessage("\nRadius prefix:\"" + str_Radius_prefix + "\"\t Spiral parameter prefix \"" + str_spiral_para_prefix + "\""); ; }
                else { oEditor.WriteMessage("\nRadius prefix:\"" + str_Radius_prefix + "\"\t Spiral length prefix \"" + str_spiral_length_prefix + "\""); }

                // next input
                pPtRes = dmMain.Editor.GetKeywords(pPtOptions);
                if (pPtRes.Status != PromptStatus.OK)
                { return; }
                strOption = pPtRes.StringResult;
            }

            if (occ != null)
            {
                // If the drawing lacks the plan scale, it is created with 1 paper unit per 1000
                // drawing units, which is a 1:1000 ratio. An existing scale of that name is left
                // as it is.
                if (!occ.HasContext("1:1000 (ELRILOR_Plan)"))
                {
                    AnnotationScale objConScale = new AnnotationScale();
                    objConScale.Name = "1:1000 (ELRILOR_Plan)";
                    objConScale.PaperUnits = 1;
                    objConScale.DrawingUnits = 1000;
                    occ.AddContext(objConScale);
                }
                else
                {
                    ObjectContext objCtx = occ.GetContext("1:1000 (ELRILOR_Plan)") as AnnotationScale;
                }
            }

            string kw11 = "CLElement";

            // A single spiral prefix is passed on. It is the parameter prefix when bnLength is
            // true and the length prefix otherwise. bnLength itself goes along so the callee knows
            // which one it received.
            string kw = (bnLength)?str_spiral_para_prefix: str_spiral_length_prefix;
            // The alignment name, the "CLElement" keyword, the height, the precision and the
            // prefixes are handed to CSAlignment, which does the labelling. This routine draws
            // nothing itself.
            CSAlignment.LabelAlignmentElements(strName, kw11, dblScale, intPrec, str_Radius_prefix, kw, bnLength, str_spiral_para_length, "", -1);

            return;
        }

        [CommandMethod("LBLALIPTS")]
        public static void LabelElementPoints()
        {
            Document dmMain = Application.DocumentManager.MdiActiveDocument;
            Editor oEditor = dmMain.Editor;
            // choose alignment
            BellaVan.SelectDesignItem oForm = new BellaVan.SelectDesignItem("ELRILOR_Alignments", false);
            oForm.Text = "Select alignment";
            DialogResult diares = Application.ShowModalDialog(null, oForm, true);
            if (diares != DialogResult.OK)
            { return; }
            string strName = oForm.strResult;
            // settings
            double dblTerrHt = double.Parse(Application.GetSystemVariable("USERR1").ToString());
            double dblScale = (dblTerrHt != 0) ? dblTerrHt : 2.5;
            string prefTgt = (Application.GetSystemVariable("USERS1").ToString());
            string prefAlign = (Application.GetSystemVariable("USERS2").ToString());

            string str_tgtPrefix = prefTgt; 
            string str_spiral_para_prefix;
            string str_arc_para_prefix;

            string str_spiral_length_prefix;
            string str_arc_length_prefix;
            string str_spiral_para_length = "R=";

            oEditor.WriteMessage("\nText height: {0:F2}\n", dblScale);

            // get annotation scale
            Database dbMain = dmMain.Database;
            ObjectContextManager ocm = dbMain.ObjectContextManager;
            ObjectContextCollection occ = ocm.GetContextCollection("ACDB_ANNOTATIONSCALES");

            // options
            PromptKeywordOptions pPtOptions = new PromptKeywordOptions("\nChoose option");
            pPtOptions.Keywords.Add("Settings");
            pPtOptions.Keywords.Add("Label");
            pPtOptions.Keywords.Default = "Label";

            PromptResult pPtRes = dmMain.Editor.GetKeywords(pPtOptions);
            if (pPtRes.Status != PromptStatus.OK)
            { return; }
            string strOption = pPtRes.StringResult;

            // This loop only covers the text height. The point prefixes are handled after it
            // through the registry and the Yes/No prompt.
            while (strOption == "Settings")
            {
                // scale
                PromptDoubleOptions pPtDbleOpt = new PromptDoubleOptions("\nText height");
                pPtDbleOpt.DefaultValue = dblScale;
                pPtDbleOpt.UseDefaultValue = true;
                pPtDbleOpt.AllowNegative = false;
                pPtDbleOpt.AllowZero = false;

                PromptDoubleResult pPtDblRes = dmMain.Editor.GetDouble(pPtDbleOpt);
                if (pPtDblRes.Status != PromptStatus.OK)
                { return; }
                dblScale = pPtDblRes.Value;
                Application.SetSystemVariable("USERR1", dblScale);

                oEditor.WriteMessage("\nText height: {0:F2}\n", dblScale);

                // next
                pPtRes = dmMain.Editor.GetKeywords(pPtOptions);
                if (pPtRes.Status != PromptStatus.OK)
                { return; }
                strOption = pPtRes.StringResult;
            }
            if (occ != null)
            {
                if (!occ.HasContext("1:1000 (ELRILOR_Plan)"))
                {
                    AnnotationScale objConScale = new AnnotationScale();
                    objConScale.Name = "1:1000 (ELRILOR_Plan)";
                    objConScale.PaperUnits = 1;
                    objConScale.DrawingUnits = 1000;
                    occ.AddContext(objConScale);
                }
                else
                {
                    ObjectContext objCtx = occ.GetContext("1:1000 (ELRILOR_Plan)") as AnnotationScale;
                }
            }

            string kw1 = "eleptcode"; // alignment points
            // These single-letter codes are stored with the prefixes under the Tangent,
            // Transitional and Curve keys. They are written to the registry and passed to the
            // labeller alongside the prefixes.
            var ptsUsed = "T"; var ptsUsed2 = "S"; var ptsUsed3 = "C";
            // registry
            var defaults = BellaVan.BellaVan.ReadRegistryDefaults("AlignmentPoints");
            // transitional start
            if (!defaults.TryGetValue("TransitionalStart", out str_tgtPrefix)) str_tgtPrefix = "PPK";
            if (!defaults.TryGetValue("TransitionalEnd", out str_spiral_para_prefix)) str_spiral_para_prefix = "KPK";
            if (!defaults.TryGetValue("CurveStart", out str_arc_para_prefix)) str_arc_para_prefix = "PKK";
            if (!defaults.TryGetValue("CurveEnd", out str_spiral_length_prefix)) str_spiral_length_prefix = "KKK";
            if (!defaults.TryGetValue("CurveMiddle", out str_arc_length_prefix)) str_arc_length_prefix = "SK";
            // The prefixes in effect are shown first. This lets the user decide from the next
            // prompt whether to change them.
            dmMain.Editor.WriteMessage("\nTransitional start:" + str_tgtPrefix + "\tTransitional end:" + str_spiral_para_prefix + "\tCurve start:" + str_arc_para_prefix + "\tCurve end:" + str_spiral_length_prefix + "\tMid curve:" + str_arc_length_prefix);
            // options
            PromptKeywordOptions promptOpt = new PromptKeywordOptions("\nChange prefixes?");
            promptOpt.Keywords.Add("Yes");
            promptOpt.Keywords.Add("No");
            promptOpt.Keywords.Default = "No";
            PromptResult promptRes = dmMain.Editor.GetKeywords(promptOpt);
            if (promptRes.Status != PromptStatus.OK)
            { return; }
            // Only the exact keyword "Yes" enables editing. The default "No", chosen by pressing
            // Enter, keeps the values shown.
            bool modify = promptRes.StringResult == "Yes";

            if (modify)
            {
                // transitional start
                PromptStringOptions promptStrOpt = new PromptStringOptions("\nTransitional start prefix");
                // None of these prompts has a default. Cancelling one keeps that prefix's current
                // value and moves on to the next prompt, rather than ending the command.
                PromptResult promptStrRes = dmMain.Editor.GetString(promptStrOpt);
                if (promptStrRes.Status == PromptStatus.OK)
                    str_tgtPrefix = promptStrRes.StringResult;
                // transitional end
                promptStrOpt = new PromptStringOptions("\nTransitional end prefix");
                promptStrRes = dmMain.Editor.GetString(promptStrOpt);
                if (promptStrRes.Status == PromptStatus.OK)
                    str_spiral_para_prefix = promptStrRes.StringResult;

                // curve arc start
                promptStrOpt = new PromptStringOptions("\nCurve start prefix");
                promptStrRes = dmMain.Editor.GetString(promptStrOpt);
                if (promptStrRes.Status == PromptStatus.OK)
                    str_arc_para_prefix = promptStrRes.StringResult;
                // curve arc end
                promptStrOpt = new PromptStringOptions("\nCurve end prefix");
                promptStrRes = dmMain.Editor.GetString(promptStrOpt);
                if (promptStrRes.Status == PromptStatus.OK)
                    str_spiral_length_prefix = promptStrRes.StringResult;
                // curve arc midpoint
                promptStrOpt = new PromptStringOptions("\nCurve midpoint prefix");
                promptStrRes = dmMain.Editor.GetString(promptStrOpt);
                if (promptStrRes.Status == PromptStatus.OK)
                    str_arc_length_prefix = promptStrRes.StringResult;
            }
            // The keys are distinct literals, so Add cannot meet a duplicate. The same dictionary
            // feeds both the registry write and the labeller, so both always see the same eight
            // entries.
            var pointPrefixes = new Dictionary<string, string>();
            pointPrefixes.Add("TransitionalStart", str_tgtPrefix);
            pointPrefixes.Add("TransitionalEnd", str_spiral_para_prefix);
            pointPrefixes.Add("CurveStart", str_arc_para_prefix);
            pointPrefixes.Add("CurveEnd", str_spiral_length_prefix);
            pointPrefixes.Add("CurveMiddle", str_arc_length_prefix);
            pointPrefixes.Add("Tangent", ptsUsed);
            pointPrefixes.Add("Transitional", ptsUsed2);
            pointPrefixes.Add("Curve", ptsUsed3);
            // The prefixes are saved before labelling. Edits made in this run therefore become the
            // next run's defaults even if the labelling step does not finish.
            BellaVan.BellaVan.WriteRegistryDefaults("AlignmentPoints", pointPrefixes);

            // lock document
            DocumentLock acLckDoc = dmMain.LockDocument();

            CSAlignment.LabelElementPoints(strName, kw1, dblScale, pointPrefixes);
            acLckDoc.Dispose();
        }
    }
}
