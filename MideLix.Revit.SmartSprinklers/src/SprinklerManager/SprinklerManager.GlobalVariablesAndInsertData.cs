/*
 * Loads sprinkler pipe-routing settings from rule parameter sets into the static GlobalConstantsSS
 * fields, reads a range-pipe sizing table, lists pipe types and cap or transition fittings from
 * the Revit document, and drives pipe insertion. UpdateGlobalVariables fills the globals from the
 * "Up", "Down" and common sets. SetParameters shows a dialog over a cached set and copies the
 * confirmed values back into the same globals. The InsertPipes variants load sprinkler location
 * points into an InsertData, correct that data and call the matching insertion method on it. Which
 * correction step runs depends on GlobalConstantsSS.MainLineSprinklerDirection, which the two
 * settings methods assign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows;
using System.Windows.Forms;
using System.Xml;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.Creation;

using Ac.Products;
using Ac.Products.Modules;
using Ac.Products.Settings;

using Ac.Mui;
using Ac.Gui;

using MideLix.Utilities;
using MideLix.Revit.UnitUtilities;
using MideLix.Geometry;
using MideLix.Revit.Extentions.Common.Interfaces;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.Extentions.Common.Forms;
using MideLix.Revit.Extentions.Common.Serializations;
using MideLix.Revit.Extentions.Utilities;
using MideLix.ElementUtils;
using MideLix.ElementExtentions;
using MideLix.Licensing;

using MideLix.Revit.Extentions.Common.Controls.DataReader;

using MideLix.MepUtils;



using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;



// Service class for storing, retrieving and computing all required data
namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class SprinklerManager : IMulticonfigurationController
    {
        /// <summary>
        /// Reads the upright set first, then the pendant set, then the common set. Each value is
        /// written to GlobalConstantsSS, and a missing value falls back to the given default
        /// (mostly 0). InitDefault runs only after every global is set, so it sees the new values.
        /// Serialization writes the whole set under _serializationName.
        /// </summary>
        public void UpdateGlobalVariables(RuleParameterSetSet ruleParameterSetSet, bool init = false, string name = "Default", bool serialize = true)
        {
            // Upright pipe tree

            // Get the resources and values 
            RuleParameterSet rpSetUp = ruleParameterSetSet.GetRuleParameterSet("Up");
            double hResValUp = 0;
            double vResValUp = 0;
            // The resource string sets a signed multiplier for each axis. For example, with h = 1
            // and v = -1, a stored HO of -0.5 becomes 0.5 and a stored VO of 0.3 becomes -0.3.
            GetResourceValues(rpSetUp.Resource.Value, ref hResValUp, ref vResValUp);

            GlobalConstantsSS.ElevationUpright = rpSetUp.GetLenghtValueDouble(_docH.Doc, "ElevationUpright", 0);          
            // Math.Abs drops any sign the user typed, so the offset direction comes only from the
            // resource multiplier.
            GlobalConstantsSS.HO = Math.Abs(rpSetUp.GetLenghtValueDouble(_docH.Doc, "HO", 0)) * hResValUp;
            GlobalConstantsSS.VO = Math.Abs(rpSetUp.GetLenghtValueDouble(_docH.Doc, "VO", 0)) * vResValUp;
            // The raw resource string is kept alongside the offsets it produced.
            GlobalConstantsSS.vzUpResource = rpSetUp.Resource.Value;

            GlobalConstantsSS.SeparateSprinklersToleranceUp = rpSetUp.GetLenghtValueDouble(_docH.Doc, "SeparateSprinklersToleranceUp", 0);                  


            // Pendant pipe tree
            RuleParameterSet rpSetDown = ruleParameterSetSet.GetRuleParameterSet("Down");
            double hResValDown = 0;
            double vResValDown = 0;
            GetResourceValues(rpSetDown.Resource.Value, ref hResValDown, ref vResValDown);

            GlobalConstantsSS.ElevationPedant = rpSetDown.GetLenghtValueDouble(_docH.Doc, "ElevationPedant", 0);           
            GlobalConstantsSS.HOdown = Math.Abs(rpSetDown.GetLenghtValueDouble(_docH.Doc, "HOdown", 0)) * hResValDown;
            GlobalConstantsSS.VOdown = Math.Abs(rpSetDown.GetLenghtValueDouble(_docH.Doc, "VOdown", 0)) * vResValDown;   
            GlobalConstantsSS.vzDownResource = rpSetDown.Resource.Value;

            GlobalConstantsSS.SeparateSprinklersToleranceDown = rpSetDown.GetLenghtValueDouble(_docH.Doc, "SeparateSprinklersToleranceDown", 0);

            // Common parameters
            RuleParameterSet rpSetCommon = ruleParameterSetSet.GetRuleParameterSet(GlobalConstantsSS.Common_Name);

            // Diameter and the two split coefficients are read as plain doubles with
            // GetValueDouble, not through the document-aware length reader used for the other
            // lengths.
            GlobalConstantsSS.Diameter = rpSetCommon.GetValueDouble("Diameter", 0);
            GlobalConstantsSS.DiameterMinDist = rpSetCommon.GetValueDouble("DiameterMinDist", 0);
            GlobalConstantsSS.RangePipeSplitCoefficient = rpSetCommon.GetValueDouble("RangePipeSplitCoefficient", 0);
            GlobalConstantsSS.DistributionPipeSplitCoefficient = rpSetCommon.GetValueDouble("DistributionPipeSplitCoefficient", 0);
            GlobalConstantsSS.StandarRange_FullPath = rpSetCommon.GetValueString(GlobalConstantsSS.Standard_Name);   
            // Derived product: a diameter of 0.1 with DiameterMinDist 4 gives a minimum offset of
            // 0.4.
            GlobalConstantsSS.MinHorizontalAndVerticalOffset = GlobalConstantsSS.Diameter * GlobalConstantsSS.DiameterMinDist;

            GlobalConstantsSS.MaxPedantUpright = Math.Abs(rpSetCommon.GetLenghtValueDouble(_docH.Doc, "MaxPedantUpright", 0.0));         
            GlobalConstantsSS.RangePipeLengthen = rpSetCommon.GetLenghtValueDouble(_docH.Doc, "RangePipeLengthen", 0);
            // The direct-connection flag and its offset are read from the Up and Down sets, not
            // from the common set, so each tree has its own.
            GlobalConstantsSS.DirectConnection_Up = rpSetUp.GetValueBoolean(GlobalConstantsSS.DirectConnection_ParameterName);
            GlobalConstantsSS.DirectConnection_Up_Offset = rpSetUp.GetLenghtValueDouble(_docH.Doc, GlobalConstantsSS.DirectConnectionOffset_ParameterName, 0);

            GlobalConstantsSS.DirectConnection_Down = rpSetDown.GetValueBoolean(GlobalConstantsSS.DirectConnection_ParameterName);
            GlobalConstantsSS.DirectConnection_Down_Offset = rpSetDown.GetLenghtValueDouble(_docH.Doc, GlobalConstantsSS.DirectConnectionOffset_ParameterName, 0);

            // The "as" casts leave a global null when the stored object is absent or of another
            // type.
            GlobalConstantsSS.Range_PipeType = rpSetCommon.GetValueObject("RangePipeType") as PipeType;
            GlobalConstantsSS.Sprinkler_PipeType = rpSetCommon.GetValueObject("SprinklerPipeType") as PipeType;
            GlobalConstantsSS.Distribution_PipeType = rpSetCommon.GetValueObject("DistributionPipeType") as PipeType;
            GlobalConstantsSS.Cap_FamilySymbol = rpSetCommon.GetValueObject("Cap") as FamilySymbol;
            GlobalConstantsSS.SprinklerHeadAdaptor_FamilySymbol = rpSetCommon.GetValueObject("SprinklerHeadAdaptor") as FamilySymbol;

            GlobalConstantsSS.MainLineSprinklerDirection = rpSetCommon.GetValueString("MainLineSprinklerDirection");

            GlobalConstantsSS.RangePipeConnectionType = rpSetCommon.GetValueString("RangePipeConnectionType");            
                        
            if (init)
            {
                // Runs after the globals are updated, and only when the caller asks for
                // initialisation.
                InitDefault(name);
            }

            if (serialize)
            {
                // Skipped when serialize is false, so callers can refresh the globals without
                // writing settings.
                ruleParameterSetSet.Serialize(_serializationName);
            }
        }

        /// <summary>
        /// Maps sprinkler count to range-pipe size in Revit internal units. Returns null for an
        /// empty file name, for a table with no rows, or when any step throws.
        /// </summary>
        public Dictionary<int, double> GetRangePipeStandart_121003(string fileName)
        {
            try
            {
                if (string.IsNullOrEmpty(fileName))
                {
                    return null;
                }

                Dictionary<int, double> dict = new Dictionary<int, double>();

                TableDataManager tableDataManager = new TableDataManager(_docH.UiApp, fileName);
                tableDataManager.Init();

                // Overwrites the sprinkler count of the last table row with 999, so that row is
                // keyed 999 in the result. An empty table gives index -1 here, which throws, and
                // the method returns null.
                tableDataManager.dataTable.Rows[tableDataManager.dataTable.Rows.Count - 1][GlobalConstantsSS.SprinklerCount_FieldName] = 999;

                // The display unit of the size column is read once and used to convert every row's
                // size into internal units.
                ForgeTypeId forgeTypeId = tableDataManager.dataReader.DataReaderParameterInfo[GlobalConstantsSS.RangePipeSize_FieldName].displayUnitType;
                foreach (DataRow row in tableDataManager.dataTable.Rows)
                {
                    // The unboxing cast needs the cell to hold an int; any other type throws, and
                    // the whole method returns null.
                    int count = (int)row[GlobalConstantsSS.SprinklerCount_FieldName];
                    double size = MyUnit.CovertToAPI((double)row[GlobalConstantsSS.RangePipeSize_FieldName], forgeTypeId);
                    // Dictionary.Add throws on a repeated count, so a duplicate count in the table
                    // makes the method return null rather than a partial map.
                    dict.Add(count, size);
                }

                if (dict.Count > 0)
                {
                    return dict;
                }
            }
            catch (Exception)
            { }

            return null;
        }
        
        /// <summary>
        /// Returns every PipeType element type in the document; an empty list means the document
        /// has none.
        /// </summary>
        List<PipeType> GetPipeTypes()
        {
            List<PipeType> elementTypes = new List<PipeType>();
            FilteredElementCollector collector = new FilteredElementCollector(_docH.Doc);
            collector.OfClass(typeof(PipeType)).WhereElementIsElementType();
            foreach (Element elem in collector)
            {
                PipeType pipeType = elem as PipeType;
                if (pipeType != null)
                {
                    elementTypes.Add(pipeType);
                }
            }
            return elementTypes;
        }

        /// <summary>
        /// Expects at least three '_'-separated parts. The first part is ignored, and the second
        /// and third become the horizontal and vertical multipliers. Fewer parts throw
        /// IndexOutOfRangeException here, which is not caught.
        /// </summary>
        void GetResourceValues(string resourceValue, ref double h, ref double v)
        {
            string[] sa = resourceValue.Split('_');
            h = GetDouble(sa[1]);
            v = GetDouble(sa[2]);
        }

        /// <summary>
        /// A leading 'm' marks a negative number: "m2" gives -2 and "3" gives 3. An empty string
        /// throws on s[0]. double.Parse uses the current culture.
        /// </summary>
        double GetDouble(string s)
        {
            if (s[0] == 'm')
            {
                return double.Parse(s.Substring(1)) * (-1);
            }
            else
            {
                return double.Parse(s);
            }
        }
        /// <summary>
        /// Builds the dialog's parameter set, or reuses the cached one, and shows it. On OK it
        /// copies the edited values into GlobalConstantsSS and returns true; on cancel it returns
        /// false and leaves the globals unchanged.
        /// </summary>
        bool SetParameters()
        {

            RuleParameterSet ruleParameterSet = GlobalConstantsSS.SprinklerManeger_RuleParameterSet;
            // The cached set is rebuilt when none exists or when the active document's path
            // differs from the one it was built for. Settings shown for one document are therefore
            // not reused for another.
            if (ruleParameterSet == null || _docH.Doc.PathName != GlobalConstantsSS.SprinklerManeger_DocumentPathName)
            {
                ruleParameterSet = new RuleParameterSet()
                {
                    CaptionWidth = 250,
                    ValueWidth = 200,
                    RuleParameters = new List<RuleParameter>()
                };

                // Each parameter starts from the current global value, so the dialog opens with
                // the settings already in effect.
                ruleParameterSet.AddRuleParameter(_docH.Doc, "Diameter", Localization.GetString("labelSprinklerPipeDiameter"), SpecTypeId.Length, GlobalConstantsSS.Diameter);
                ruleParameterSet.AddRuleParameter(_docH.Doc, "DeltaVertical", Localization.GetString("labelDeltaVertical"), SpecTypeId.Length, GlobalConstantsSS.DeltaVertical);
                ruleParameterSet.AddRuleParameter(_docH.Doc, "DeltaRangeHorizontalUp", Localization.GetString("labelDeltaRangeHorizontalUp"), SpecTypeId.Length, GlobalConstantsSS.DeltaRangeHorizontalUp);
                ruleParameterSet.AddRuleParameter(_docH.Doc, "DeltaRangeVerticalUp", Localization.GetString("labelDeltaRangeVerticalUp"), SpecTypeId.Length, GlobalConstantsSS.DeltaRangeVerticalUp);

                ruleParameterSet.AddRuleParameter(_docH.Doc, "DeltaRangeHorizontalDown", Localization.GetString("labelDeltaRangeHorizontalDown"), SpecTypeId.Length, GlobalConstantsSS.DeltaRangeHorizontalDown);
                ruleParameterSet.AddRuleParameter(_docH.Doc, "DeltaRangeVerticalDown", Localization.GetString("labelDeltaRangeVerticalDown"), SpecTypeId.Length, GlobalConstantsSS.DeltaRangeVerticalDown);

                ruleParameterSet.AddRuleParameter(_docH.Doc, "Delta", Localization.GetString("labelDelta"), SpecTypeId.Length, GlobalConstantsSS.Delta);
                
                // Lists the cap fitting types and appends a row with Index "-1", so the user can
                // choose no cap.
                DataTable dataTableFamilies = GetCaps().Cast<Element>().ToList().GetElementsData();
                DataRow dataRowNull = dataTableFamilies.NewRow();
                dataRowNull["Index"] = "-1";
                dataRowNull["FamilyTypeName"] = TranslationUtilities.GetMessageText("globalCaptionNone");
                dataTableFamilies.Rows.Add(dataRowNull);                

                ruleParameterSet.AddRuleParameter("Cap", Localization.GetString("labelCap"), dataTableFamilies, "FamilyTypeName", "Index", "FamilyTypeName", "Element","");

                RuleParameter ruleParameterMainLineDirection = new RuleParameter();
                ruleParameterMainLineDirection.Name = "MainLineSprinklerDirection";
                ruleParameterMainLineDirection.Caption = Localization.GetString("labelMainLineType");
                // The empty key stands for no main-line direction. InsertPipes and InsertPipes1
                // test for an empty direction to decide whether to run the line correction.
                ruleParameterMainLineDirection.AddKeyValue("", TranslationUtilities.GetMessageText("globalCaptionNone"));
                ruleParameterMainLineDirection.AddKeyValue("U", Localization.GetString("globalCaptionUp"));
                ruleParameterMainLineDirection.AddKeyValue("D", Localization.GetString("globalCaptionDown"));
                ruleParameterMainLineDirection.ValueString = GlobalConstantsSS.MainLineSprinklerDirection;
                ruleParameterMainLineDirection.SetDataType(typeof(string));
                ruleParameterSet.RuleParameters.Add(ruleParameterMainLineDirection);



                ruleParameterSet.AddRuleParameter(_docH.Doc, "Tolerance", Localization.GetString("labelTolerance"), SpecTypeId.Length, GlobalConstantsSS.Tolerance);

                RuleParameter ruleParameterJustPipholders = new RuleParameter();
                ruleParameterJustPipholders.Name = "JustPipeholders";
                ruleParameterJustPipholders.Caption = Localization.GetString("labelJustPipeholders");
                ruleParameterJustPipholders.SetDataType(typeof(bool));
                ruleParameterSet.RuleParameters.Add(ruleParameterJustPipholders);

                // The cache and its document path are stored together, so the check above can
                // detect a document change.
                GlobalConstantsSS.SprinklerManeger_RuleParameterSet = ruleParameterSet;
                GlobalConstantsSS.SprinklerManeger_DocumentPathName = _docH.Doc.PathName;
            }


            string ruleParameterTitle = Localization.GetString("menuItemInsertPipes");
            FormRuleParameters frm = new FormRuleParameters(ruleParameterSet, ruleParameterTitle);

            // Widens the form by 100 pixels beyond its default size.
            frm.Width += 100;

            frm.ShowDialog();
            if (frm.DialogResult == DialogResult.OK)
            {
                // Keeping the edited set means the next call shows the values the user just
                // confirmed.
                GlobalConstantsSS.SprinklerManeger_RuleParameterSet = frm.ParameterSet;

                GlobalConstantsSS.Diameter = frm.ParameterSet.GetLenghtValueDouble(_docH.Doc, "Diameter", 0);
                // This path uses a fixed multiplier of 4 instead of DiameterMinDist: a diameter of
                // 0.05 gives 0.2.
                GlobalConstantsSS.MinHorizontalAndVerticalOffset = GlobalConstantsSS.Diameter * 4;

                GlobalConstantsSS.DeltaVertical = frm.ParameterSet.GetLenghtValueDouble(_docH.Doc, "DeltaVertical", 0);
                GlobalConstantsSS.DeltaRangeHorizontalUp = frm.ParameterSet.GetLenghtValueDouble(_docH.Doc, "DeltaRangeHorizontalUp", 0);
                GlobalConstantsSS.DeltaRangeVerticalUp = frm.ParameterSet.GetLenghtValueDouble(_docH.Doc, "DeltaRangeVerticalUp", 0);
                GlobalConstantsSS.DeltaRangeHorizontalDown = frm.ParameterSet.GetLenghtValueDouble(_docH.Doc, "DeltaRangeHorizontalDown", 0);
                GlobalConstantsSS.DeltaRangeVerticalDown = frm.ParameterSet.GetLenghtValueDouble(_docH.Doc, "DeltaRangeVerticalDown", 0);
                GlobalConstantsSS.Delta = frm.ParameterSet.GetLenghtValueDouble(_docH.Doc, "Delta", 0);
                GlobalConstantsSS.Tolerance = frm.ParameterSet.GetLenghtValueDouble(_docH.Doc, "Tolerance", 0);
                GlobalConstantsSS.MainLineSprinklerDirection = frm.ParameterSet.GetValueString("MainLineSprinklerDirection");
                // When the set has no string for RangePipeConnectionType, the ?? keeps the value
                // already in the global.
                GlobalConstantsSS.RangePipeConnectionType = frm.ParameterSet.GetValueString("RangePipeConnectionType") ?? GlobalConstantsSS.RangePipeConnectionType;

                GlobalConstantsSS.Cap_FamilySymbol = frm.ParameterSet.GetValueObject("Cap") as FamilySymbol;


                bool pipeCentralize = true;
                if (Math.Abs(GlobalConstantsSS.DeltaContourHorizontal) < 0.001 && Math.Abs(GlobalConstantsSS.DeltaContourVertical) < 0.001)
                {
                    pipeCentralize = true;
                }

                // A horizontal range offset below 0.001 internal units counts as zero, and then
                // the matching vertical offset is cleared as well. The same rule applies to the
                // pendant offsets below.
                if (Math.Abs(GlobalConstantsSS.DeltaRangeHorizontalUp) < 0.001)
                {
                    GlobalConstantsSS.DeltaRangeVerticalUp = 0;
                }

                if (Math.Abs(GlobalConstantsSS.DeltaRangeHorizontalDown) < 0.001)
                {
                    GlobalConstantsSS.DeltaRangeVerticalDown = 0;
                }


                return pipeCentralize;
            }

            // Reached when the dialog closes with anything other than OK.
            return false;
        }

        /// <summary>
        /// Returns pipe-fitting types whose family part type is Cap. The default of -1 makes a
        /// family without that parameter fail the match. Any exception makes the method return
        /// null.
        /// </summary>
        List<FamilySymbol> GetCaps()
        {
            try
            {
                List<FamilySymbol> familySymbols = new List<FamilySymbol>();
                FilteredElementCollector collector = new FilteredElementCollector(_docH.Doc);
                collector.OfCategory(BuiltInCategory.OST_PipeFitting).WhereElementIsElementType();
                foreach (Element elem in collector)
                {
                    FamilySymbol familySymbol = elem as FamilySymbol;
                    if (familySymbol != null)
                    {
                        Family family = familySymbol.Family;
                        if (family != null)
                        {
                            int partType = family.GetParameterValueAsInteger(BuiltInParameter.FAMILY_CONTENT_PART_TYPE, -1);
                            if (partType == (int)PartType.Cap)
                            {
                                familySymbols.Add(familySymbol);
                            }
                        }
                    }
                }

                return familySymbols;
            }
            catch (Exception)
            {
            }
    
            return null;
        }
     
        /// <summary>
        /// Same scan as GetCaps, but it keeps fittings whose family part type is Transition; it
        /// returns null on an exception.
        /// </summary>
        List<FamilySymbol> GetTransitions()
        {
            try
            {
                List<FamilySymbol> familySymbols = new List<FamilySymbol>();
                FilteredElementCollector collector = new FilteredElementCollector(_docH.Doc);
                collector.OfCategory(BuiltInCategory.OST_PipeFitting).WhereElementIsElementType();
                foreach (Element elem in collector)
                {
                    FamilySymbol familySymbol = elem as FamilySymbol;
                    if (familySymbol != null)
                    {
                        Family family = familySymbol.Family;
                        if (family != null)
                        {
                            int partType = family.GetParameterValueAsInteger(BuiltInParameter.FAMILY_CONTENT_PART_TYPE, -1);
                            if (partType == (int)PartType.Transition)
                            {
                                familySymbols.Add(familySymbol);
                            }
                        }
                    }
                }

                return familySymbols;
            }
            catch (Exception)
            {
            }

            return null;
        }


        /// <summary>
        /// Adds each sprinkler's location point to insertData inside a transaction, corrects the
        /// data, then lets insertData create the pipes. Any exception outside the inner block
        /// returns false.
        /// </summary>
        bool InsertPipes(ref InsertData insertData, Pipe pipe, List<FamilyInstance> sprinklers)
        {
            try
            {
                
                Transaction transaction = new Transaction(_docH.Doc);
                transaction.Start(Localization.GetString("menuItemInsertPipes"));
                try
                {
                    foreach (FamilyInstance fi in sprinklers)
                    {
                        // Sprinklers with no location point are skipped rather than added.
                        XYZ xyz = fi.GetLocationPointPoint();
                        if (xyz != null)
                        {
                            insertData.AddItem(xyz, fi);
                        }
                    }

                    transaction.Commit();
                }
                catch (Exception)
                {
                    // After a rollback, execution still goes on to CorrectData and insertion
                    // instead of returning.
                    transaction.RollBack();
                }


                // CorrectData always runs. The line correction runs only when a main-line
                // direction is set, that is, when it is not null and not the empty "none" key.
                insertData.CorrectData();
                if (!string.IsNullOrEmpty(GlobalConstantsSS.MainLineSprinklerDirection))
                {
                    insertData.CorrectLinesData();
                }

                return insertData.InsertPipes();                
            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// Same flow as InsertPipes, but it calls the CorrectLinesData1 and InsertPipes1 variants
        /// on insertData.
        /// </summary>
        bool InsertPipes1(ref InsertData insertData, Pipe pipe, List<FamilyInstance> sprinklers)
        {
            try
            {

                Transaction transaction = new Transaction(_docH.Doc);
                transaction.Start(Localization.GetString("menuItemInsertPipes"));
                try
                {
                    foreach (FamilyInstance fi in sprinklers)
                    {
                        XYZ xyz = fi.GetLocationPointPoint();
                        if (xyz != null)
                        {
                            insertData.AddItem(xyz, fi);
                        }
                    }

                    transaction.Commit();
                }
                catch (Exception)
                {
                    transaction.RollBack();
                }


                insertData.CorrectData();
                if (!string.IsNullOrEmpty(GlobalConstantsSS.MainLineSprinklerDirection))
                {
                    insertData.CorrectLinesData1();
                }

                return insertData.InsertPipes1();
            }
            catch (Exception)
            { }
            return false;
        }


        /// <summary>
        /// Loads the selected sprinklers into insertData. It then builds a second InsertData from
        /// every unconnected sprinkler in the same spaces and uses that wider set to compute
        /// leading points, which it applies to the selection before InsertPipes2 runs.
        /// </summary>
        bool InsertPipes2(ref InsertData insertData, Pipe pipe, List<FamilyInstance> sprinklers)
        {
            try
            {
                // A failure to load the selected sprinklers stops the method before any other
                // work.
                if (!InitInsertData(ref insertData, sprinklers))
                {
                    return false;
                }

                List<FamilyInstance> allSprinklers = GetAllSprinklers(sprinklers);
                // Sprinklers that are already connected are removed from the wider set, so only
                // unconnected heads take part in choosing leading points.
                RemoveConnectedSprinklers(ref allSprinklers);

                InsertData insertDataI = InsertData.Init(_docH.UiApp, null, pipe, _libraryLocation, this);
                if (insertDataI == null)
                {
                    return false;
                }

                // Unlike the first call, a false result here does not stop the method.
                InitInsertData(ref insertDataI, allSprinklers);


                SprinklerDirectionEnum sde = GlobalConstantsSS.GetMainLineSprinklerDirection();

                // Leading points come from the main-line direction read from the globals.
                List<LeadingPointData> leadList = insertDataI.GetLeadingPoints(sde);

                // A null list means no leading points were found; the user sees message024 and
                // nothing is inserted.
                if (leadList == null)
                {
                    UtilitiesSS.ShowMessage("message024", true);
                    return false;
                }
                insertData.SetLeadingPoints(leadList, sde);


                // Direction
                try
                {
                    // Flattens every range of every item and takes each range's parent sprinkler
                    // direction. It keeps only ranges whose direction differs from the main line
                    // and that have no SuperItem, then reduces the result to distinct directions.
                    List<SprinklerDirectionEnum> sdDirections = insertData.Items.
                        SelectMany(item1 => item1.ItemsRanges,
                        (item1, range) => new { item1, range }).
                        Select(b => new { b, b.range.ItemParent.SprinklerDirection }).
                        Select(b => new { b, super = b.b.range.SuperItem }).
                        Where(b => b.b.SprinklerDirection != sde && b.super == null).
                        Select(b => b.b.SprinklerDirection).
                        Distinct().ToList();

                    // Only when exactly one such other direction exists are its leading points
                    // added too. With none or several, only the main-direction points stay set,
                    // and errors in this block are ignored so that insertion still runs.
                    if (sdDirections.Count == 1)
                    {
                        SprinklerDirectionEnum sprinklerDirection = sdDirections.FirstOrDefault();
                        List<LeadingPointData> leadList1 = insertDataI.GetLeadingPoints(sprinklerDirection);
                        insertData.SetLeadingPoints(leadList1, sprinklerDirection);
                    }
                }
                catch
                { }
                               
                return insertData.InsertPipes2();
            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// Collects the spaces of the given sprinklers and returns every sprinkler found in those
        /// spaces through the overload that takes spatial elements. If any step throws, for example
        /// when GetSpace gives null and UniqueId is read from it, the method returns null.
        /// </summary>
        List<FamilyInstance> GetAllSprinklers(List<FamilyInstance> sprinklers)
        {
            try
            {
                // Distinct on the UniqueId means each space is looked up once, however many
                // sprinklers share it.
                IEnumerable<string> ss = sprinklers.Select(item => new { item, roomEl = item.GetSpace() }).Select(b => new { b, uid = b.roomEl.UniqueId }).Select(b => b.uid).Distinct();
                
                List<Autodesk.Revit.DB.SpatialElement> spaceList = new List<Autodesk.Revit.DB.SpatialElement>();
                foreach (string ef in ss)
                {
                    // Elements that are not SpatialElement, or that cannot be found, are skipped.
                    Autodesk.Revit.DB.SpatialElement esp = CollectorUtils.GetElement(_docH.Doc, ef) as Autodesk.Revit.DB.SpatialElement;
                    if (esp != null)
                    {
                        spaceList.Add(esp); 
                    }
                }           

                return GetAllSprinklers(spaceList);
            }
            catch (Exception)
            { }

            return null;
        }
    }
}
