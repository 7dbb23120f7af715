/*
 * Drives the interactive update of sprinkler range pipes in a Revit model. It loads a rule
 * parameter set set, either from the settings stored on a picked sprinkler or through
 * DeserializeRuleParameterSetSet with no source. From the common set it reads the range pipe type,
 * the diameter table and the connection type, then loops on a modeless tree form. Each confirmed
 * pass finds the single branch under the chosen root and its nearest connector point, runs
 * UpdateRange1 on that branch, and joins the free pipe and fitting connectors left at that point.
 * Static helpers map connection-type codes, check the split coefficient and sort the elements
 * attached to a fitting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ac.Mui;
using MideLix.ElementExtentions;
using static MideLix.ElementUtils.ExtensibleStorageUtils.SchemaUtils;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.ProgressBar;
using MideLix.Revit.SmartSprinklers.DataManagers;
using MideLix.Revit.SmartSprinklers.SprinklerManager.Serialization;
using MideLix.Utilities.SerializationUtils;
using MideLix.Revit.Extentions.Common.Forms;
using MideLix.Revit.Extentions.Common.Interfaces;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.Extentions.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using MideLix.ElementUtils;
using MideLix.ElementUtils.ExtensibleStorageUtils;
using static MideLix.Revit.SmartSprinklers.GlobalConstantsSS;
using RuleParameterSetSet = MideLix.Revit.Extentions.Common.Serializations.RuleParameters.RuleParameterSetSet;
using SystemTreeElement = MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker.SystemTreeElement;
using RangeConnectionType = MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker.RangeConnectionType;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class SprinklerManager : IMulticonfigurationController
    {
        private bool _byRootPipeType;
        public bool ShowMessages;
        public DistributionDataManager _distributionDM;
        public PipeType _distributionPipeType;

        public RuleParameterSetSet _ruleParameterSetSet;

        #region Variables

        private UpdateRangeData _updateRangeData;

        private int currentIndex;

        /// <summary>
        /// Supplies the UI application used for picking and for the walker form, and the document
        /// that elements are read from and regenerated.
        /// </summary>
        private DocumentContainer _docH;

        private RangeDataManager _rangeDM;
        private List<SystemTreeElement> _treeElements;

        private DataSet _dataTables;

        private FormRuleParameterSetSet _formRuleParameterSetSet;

        private string _libraryLocation;

        private string _transactionName;

        private string _commonErrorMessage;

        private List<Element> _commonErrorElements;

        private int _rangeIndex;
        private int _allRangeIndex;

        #endregion



        #region IMulticonfigurationController

        private IDefaultConfigurationControler _defaultConfigurationControler;
        #endregion


        #region Module 3
        /// <summary>
        /// Returns Succeeded once the user leaves the tree form with anything other than OK.
        /// Returns Cancelled when no settings, no valid pipe type or no diameter table is found.
        /// Any exception escaping setup or the loop is swallowed, the progress display is hidden
        /// and Cancelled is returned.
        /// </summary>
        public Result UpdateRange(string TransactionGroupName, bool configFromSprinkler = false)
        {
            try
            {
                RuleParameterSetSet rpss = null;
                #region 1.Справочники с настрйоками, настроеки данной трансакции предыдущий раз

                //2а.
                if (configFromSprinkler)
                {
                    try
                    {
                        // Restricts the pick to sprinkler elements; a failure in picking, reading
                        // the stored string or deserializing ends the command as Cancelled.
                        var ecf = new MideLix.ElementUtils.SelectionFilter.ElementCategoryFilter(new[] {BuiltInCategory.OST_Sprinklers});
                        bool b = false;
                        Reference r = SelectionUtils.PromptUserToSelectInModelReference(_docH.UiApp,
                            ObjectType.Element, ecf, "Select Sprinkler", ref b);

                        Element e = _docH.Doc.GetElement(r);
                        // The sprinkler keeps its settings as nested XML: the schema field holds
                        // an ElementData, whose AdditionalData holds the serialized
                        // RuleParameterSetSet.
                        var str1 = SchemaUtils.GetEntityValueString(GetOrCreateSchema(_docH.Doc, false), e,
                            ElementData_FieldName);
                        var ed = MideLix.Utilities.SerializationUtils.Serializer.DeserializeXml(str1, typeof(ElementData)) as ElementData;
                        var str2 = ed.AdditionalData;
                        var rpss1 = MideLix.Utilities.SerializationUtils.Serializer.DeserializeXml(str2,
                            typeof(RuleParameterSetSet)) as RuleParameterSetSet;
                         // The stored set is passed through DeserializeRuleParameterSetSet, which
                         // yields either the set used below or null.
                         rpss = DeserializeRuleParameterSetSet(rpss1, false);
                    }
                    catch
                    {
                        return Result.Cancelled;
                    }

                }
                else
                {
                    rpss = DeserializeRuleParameterSetSet(null, false);
                }

                if (rpss == null)
                {
                    return Result.Cancelled;

                }


                MideLix.Revit.Extentions.Utilities.Serializer.SerializeXml(rpss);
                var ruleParameterSet = rpss.GetRuleParameterSet(GlobalConstantsSS.Common_Name);
                RangeDataManager ShortRangeDataManager1 = null;
                // The range data manager is built from the standard file named in the common set;
                // if construction throws or Init returns false it stays null, which later leads to
                // the missing-diameters warning.
                try
                {
                    var fileName = ruleParameterSet.GetValueString(GlobalConstantsSS.Standard_Name);
                    ShortRangeDataManager1 =
                        new RangeDataManager(_docH.UiApp, fileName);
                    if (!ShortRangeDataManager1.Init())
                    {
                        ShortRangeDataManager1 = null;
                    }

                }
                catch
                {
                }


                //3b.
                var rpsCommon = ruleParameterSet;


                //4b. REDUCING OR PIPE TYPE READ
                var pipeType1 = rpsCommon.GetValueObject("RangePipeType") as PipeType;


                // The stored value reaches this check as null when it is not a PipeType.
                if (!CheckPipeTypeParameters(pipeType1))
                {
                  return Result.Cancelled;

                }


                #endregion






                // -1 is the fallback when no diameter is stored.
                var rangeDiameter = rpsCommon.GetValueDouble("Diameter", -1);
                var rangePipeConnectionType =
                    rpsCommon.GetValueString("RangePipeConnectionType");
                var newFile = false;


                //1c. Доступ к справочникам
                Dictionary<int, double> diameters = null;
                // A SplitIndependent connection takes no diameter table, so diameters stays null
                // and the command stops with the warning; an empty table is treated the same as
                // none.
                if (ShortRangeDataManager1 != null)
                {
                    var pct = GetRangeConnectionType(rangePipeConnectionType);
                    if (pct != RangeConnectionType.SplitIndependent)
                    {
                        diameters = ShortRangeDataManager1.GetDiameters(pct, -1, -1);
                        if (diameters is { Count: 0 })
                        {
                            diameters = null;
                        }

                    }
                }
                if (diameters == null)
                {
                    // With no data manager the path is null, so the warning is shown with a null
                    // file name.
                    var file = Path.GetFileNameWithoutExtension(ShortRangeDataManager1?.GetFullFileName());
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("message033", file), MessageBoxIcon.Warning);
                    return Result.Cancelled;
                }
                // Each pass builds a fresh walker; a missing start point or a failed update only
                // shows a warning and reopens the form, so only leaving the form ends the loop.
                while (true)
                {
SprinklerWalker walker1 = new(_docH.UiApp, true);
#region 4. Show FORM for 

                    if (walker1.ShowFormWithJustTreeModlessForRangePipe()!= DialogResult.OK)
                        break;
                    Progress.Hide();
                    #endregion

                    var rootElementC = walker1.GetRoot();

                    // This call advances rootElementC to its single child, so UpdateRange1 works
                    // on the branch below the picked root.
                    var endPoint = GetUpdateEndPoint(ref rootElementC);
                    if (endPoint == null)
                    {
                        MessageBoxUtilities.ShowMessage1("No start point found", MessageBoxIcon.Warning);
                        continue;
                    }

                    var errorCode = UpdateRange1(diameters, rpsCommon,
                        rangeDiameter, pipeType1,
                        endPoint,
                        rootElementC, false, newFile);

                    if (errorCode != Result.Succeeded)
                    {
                        MessageBoxUtilities.ShowMessage1(Localization.GetString("message032"), MessageBoxIcon.Warning);
                        continue;
                    }

                    // Runs only after a successful update, joining the free pipe and fitting
                    // connectors that meet at the start point.
                    Connect2DistributionFitting(endPoint);

                }

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
               
            }

            Progress.Hide();
            return Result.Cancelled;


        }

        /// <summary>
        /// Requires the root to have exactly one child, otherwise returns null. Example: child
        /// connectors at distances 0.0 and 3.2 from the root point sort to the 0.0 one, whose
        /// origin is returned. Any exception, such as a child with no connectors, yields null.
        /// </summary>
        private XYZ GetUpdateEndPoint(ref SystemTreeElement root)
        {
            try
            {
                if (root.Childs.Count != 1)
                {
                    return null;
                }
                XYZ rootPoint = GetPoint(root).CloneXYZ();

                var pipeConnectors2 = ConnectorUtils.GetConnectors(root.Childs.First().Element)
                    .Select(item => new { item, dist = rootPoint.DistanceTo(item.Origin) }).OrderBy(b => b.dist)
                    .Select(b => new { dist = b.dist, item = b.item });


                // root is reassigned before First is evaluated, so the caller's root has already
                // moved to the child even when null comes back from the catch.
                root = root.Childs[0];

                return pipeConnectors2.First().item.Origin;
            }
            catch (Exception e)
            {
                
            }
            return null;
        }

        /// <summary>
        /// Sorts each element attached to the fitting's owner: any family instance sets
        /// foundFamilyInstance, and pipes go to rangePipes or unknownPipes by IsRangePipe. Other
        /// elements are ignored and foundSprinklerPipe is left unchanged. The flag is only ever set
        /// to true and the lists are only appended to, so results accumulate across calls unless
        /// the caller resets them.
        /// </summary>
        private static void ProceedConnectedElements(Connector fittingConnector, ref List<Pipe> unknownPipes,
            ref bool foundFamilyInstance, ref List<Pipe> rangePipes, ref bool foundSprinklerPipe)
        {
            foreach (Element connectedElement in ConnectorUtils.GetConnectedElements(fittingConnector.Owner))
            {
                if (connectedElement is FamilyInstance)
                {
                    foundFamilyInstance = true;
                }
                else if (connectedElement is Pipe p)
                {
                    if (IsRangePipe(connectedElement as Pipe))
                    {
                        rangePipes.Add(connectedElement as Pipe);
                    }
                    else
                    {
                        unknownPipes.Add(connectedElement as Pipe);
                    }
                }

            }

        }
        /// <summary>
        /// Regenerates first so that the connectors queried at the point reflect the changes just
        /// made by the update.
        /// </summary>
        private void Connect2DistributionFitting(XYZ point)
        {
            try
            {
                DocumentRefreshUtils.RegenerateDocument(_docH.Doc);

                var pipeConnectors2 = ConnectorUtils.GetConnectorsAtPoint(_docH.Doc, point).Where(c => !c.IsConnected).ToList();

                Connector pc = null;
                Connector rc = null;
                // Acts only when exactly two free connectors sit at the point and they are one
                // pipe connector and one family instance connector; two of the same kind leave the
                // method without connecting.
                if (pipeConnectors2.Count == 2)
                {
                    foreach (Connector c in pipeConnectors2)
                    {
                        if (c.Owner is Pipe)
                        {
                            if (pc != null)
                            {
                                return;
                            }
                            pc = c;


                        }
                        else if (c.Owner is FamilyInstance)
                        {
                            if (rc != null)
                            {
                                return;
                            }
                            rc = c;
                        }
                       

                    }
                  
                    
                    if (pc != null && rc != null)
                    {
                        // Radii are in Revit internal feet. A gap above 0.001, for example pipe
                        // 0.0417 versus fitting 0.0521, sets the fitting connector to 0.0417 so
                        // both match before connecting.
                        if (Math.Abs(pc.Radius - rc.Radius) > 0.001)
                        {
                            rc.Radius = pc.Radius;
                        }
                        ConnectorUtils.ConnectTo(pc, rc);
                    }

                }

            }
            catch(Exception e)
            {
                
            }
           

            // Exceptions above are swallowed, so this second regeneration still runs after a
            // failed connection attempt.
            DocumentRefreshUtils.RegenerateDocument(_docH.Doc);
        }

    

        /// <summary>
        /// "C" maps to Continuous and "S" maps to SpitTogether. Any other value, including null or
        /// lower case, falls to SplitIndependent.
        /// </summary>
        public static RangeConnectionType GetRangeConnectionType(string rangePipeConnectionTypeString)
        {
            var retVal = RangeConnectionType.SplitIndependent;

            switch (rangePipeConnectionTypeString)
            {
                case "C":
                    return RangeConnectionType.Continuous;

                case "S":
                    return RangeConnectionType.SpitTogether;

                default:
                    return retVal;

            }

        }

        /// <summary>
        /// Reads the coefficient with -1 as the fallback and accepts it only strictly between 0.001
        /// and 0.99. For example, 0.5 gives 0.5, while 1.0, a missing value or a read exception
        /// give 0.0.
        /// </summary>
        public static double GetRangePipeSplitCoefficient(RuleParameterSet rpsCommon)
        {
            try
            {
                double rangeCoefficient = rpsCommon.GetValueDouble1("RangePipeSplitCoefficient", -1);
                if (rangeCoefficient > 0.001 && rangeCoefficient < 0.99)
                {
                    return rangeCoefficient;
                }

            }
            catch (Exception)
            {

            }
            return 0.0;
        }


        #endregion

    }
}
