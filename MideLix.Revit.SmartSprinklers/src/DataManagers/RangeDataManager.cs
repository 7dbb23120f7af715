/*
 * Loads a table of range pipe sizes and answers diameter lookups keyed by last-range count,
 * sprinkler count and range pipe connection type. Init needs the base class to fill dataTable and
 * dataReader first; it then adds a Diameter column of sizes converted to API units and probes the
 * table to set a shared flag on InsertDataItemRange. The main GetDiameters overload either does an
 * exact lookup or walks a chain of looser filters until one returns rows. Each result is a
 * dictionary from Max Sprinkler Count to diameter, filled by AddRows.
 */
using MideLix.Revit.Extentions.Common.Controls;
using MideLix.Revit.Extentions.Common.Controls.DataReader;
using MideLix.Revit.Extentions.MEP;
using MideLix.Revit.Extentions.Utilities;
using MideLix.Revit.SmartSprinklers.SprinklerManager;
using MideLix.Revit.UnitUtilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime;
using static MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker;

namespace MideLix.Revit.SmartSprinklers.DataManagers
{

    public class RangeDataManager: TableDataManager
    {
        /// <summary>
        /// Size column read from the file in display units; the Diameter column added by Init holds
        /// the API-unit copy that the lookups return.
        /// </summary>
        string ValueRead_FieldName = "Range Pipe Size";
        string Value_FieldName = "Diameter";


        /// <summary>
        /// Filter columns; the fallback lookups and Init pass -1 as the value for Last Ranges and
        /// Sprinkler Count.
        /// </summary>
        string LastRanges_FieldName = "Last Ranges";
        string SprinklerCount_FieldName = "Sprinkler Count";
        string RangePipeConnectionType_FieldName = "Range Pipe Connection Type";
        string MaxSprinklerCount_FieldName = "Max Sprinkler Count";



        public RangeDataManager(Autodesk.Revit.UI.UIApplication uiApp, string fileName) : base(uiApp, fileName)
        {

        }






        public override bool Init()
        {
            try
            {
                if (!base.Init())
                    return false;




                dataTable.Columns.Add(Value_FieldName, typeof(double));


                // Every row is converted with the display unit taken from this parameter info;
                // without it the sizes cannot be converted and Init returns false.
                DataReaderParameterInfo parameterInfo = dataReader.GetParameterInfo(ValueRead_FieldName);

                if (parameterInfo == null)
                    return false;


                ForgeTypeId displayUnitType = parameterInfo.displayUnitType;





                foreach (DataRow row in dataTable.Rows)
                {
                    // A row whose size is not a double makes this cast throw, so Init ends in the
                    // catch block and returns false.
                    double val = (double)row[ValueRead_FieldName];
                    row[Value_FieldName] = MyUnit.CovertToAPI(val, displayUnitType);
                }





                // Exact probe with both counts at -1 and the connection type text "All", retried
                // with lowercase "all" when the first probe returns null or no rows.
                Dictionary<int, double> diameters = GetDiameters(RangeConnectionType.Centre, -1, -1, true, "All");
                if (diameters == null || diameters.Count == 0)
                    diameters = GetDiameters(RangeConnectionType.Centre, -1, -1, true, "all");



                // Exactly one matching row sets the shared flag to true; zero rows, several rows
                // or a failed probe set it to false.
                if(diameters!=null && diameters.Count==1)
                {
                    InsertDataItemRange.AssignSameDiameterForAllRangeSprinklersDependentOnCount = true;

                }
                else
                {
                    InsertDataItemRange.AssignSameDiameterForAllRangeSprinklersDependentOnCount = false;
                }


                


                return true;
            }
            catch (Exception ex)
            {


            }

            return false;
        }




        /// <summary>
        /// Looser lookup used by the fallback chain: each of the three fields becomes a filter
        /// clause from GetString4RowFilter, and the matches are returned even if empty.
        /// </summary>
        public Dictionary<int, double> GetDiameters(int LastRanges, int SprinklerCount, string RangePipeConnectionType)
        {


            try
            {
                Dictionary<int, double> result = new Dictionary<int, double>();




                string filter = DataSetUtilities.GetString4RowFilter(LastRanges_FieldName, LastRanges);
                filter += " AND " + DataSetUtilities.GetString4RowFilter(SprinklerCount_FieldName, SprinklerCount);
                filter += " AND " + DataSetUtilities.GetString4RowFilter(RangePipeConnectionType_FieldName, RangePipeConnectionType);

                DataView dv = new DataView(dataTable, filter, MaxSprinklerCount_FieldName, DataViewRowState.CurrentRows);

                AddRows(ref result, dv);

                return result;
            }
            catch (Exception ex)
            {


            }


            return null;







        }


        /// <summary>
        /// Keys come from Max Sprinkler Count and values from the API-unit Diameter column; a
        /// repeated key throws from Dictionary.Add, and the callers' catch blocks turn that into
        /// null.
        /// </summary>
        private void AddRows(ref Dictionary<int, double> result, DataView dv)
        {
            foreach (DataRowView row in dv)
            {
                result.Add((int)row[MaxSprinklerCount_FieldName], (double)row[Value_FieldName]);
            }
        }

        public Dictionary<int , double> GetDiameters(RangeConnectionType rangeConnectionType, int LastRanges, int SprinklerCount, bool exatct = false, string RangePipeConnectionType = "")
        {


            try
            {
                Dictionary<int, double> result = new Dictionary<int, double>();
                
                // One and Two overwrite the RangePipeConnectionType argument with the centre or
                // sided value; any other enum value keeps the string passed in, as Init relies on
                // with "All", and an empty string makes the method return null.
                switch (rangeConnectionType)
                {
                    case CompleteSystemElementsWalker.RangeConnectionType.One:
                        RangePipeConnectionType = GlobalConstantsSS.Centre_FieldValue;
                        break;
                    case CompleteSystemElementsWalker.RangeConnectionType.Two:
                        RangePipeConnectionType = GlobalConstantsSS.Sided_FieldValue;
                        break;
                    default:
                        break;
                }


                if (string.IsNullOrEmpty(RangePipeConnectionType))
                    return null;





                // Exact mode matches all three fields by equality and never falls back; an empty
                // dictionary means no row matched.
                if (exatct)
                {
                    string filter1 = "[" + LastRanges_FieldName + "] = " + DataSetUtilities.SqlEncode(LastRanges.ToString());
                    filter1 += " AND [" + SprinklerCount_FieldName + "] = " + DataSetUtilities.SqlEncode(SprinklerCount.ToString());
                    filter1 += " AND [" + RangePipeConnectionType_FieldName + "] = '" + DataSetUtilities.SqlEncode(RangePipeConnectionType) + "'";

                    DataView dv1 = new DataView(dataTable, filter1, MaxSprinklerCount_FieldName, DataViewRowState.CurrentRows);

                    if (dv1.Count > 0)
                    {
                        AddRows(ref result, dv1);
                        return result;
                    }
                    else
                    {
                        return result;
                    }
                }





                // Last Ranges uses >=, so a request for 2 last ranges also matches rows for 3 or
                // more; if those rows repeat a Max Sprinkler Count, Add throws and null is
                // returned.
                string filter = "[" + LastRanges_FieldName + "] >= " + DataSetUtilities.SqlEncode(LastRanges.ToString());
                filter += " AND [" + SprinklerCount_FieldName + "] = " + DataSetUtilities.SqlEncode(SprinklerCount.ToString());
                filter += " AND [" + RangePipeConnectionType_FieldName + "] = '" + DataSetUtilities.SqlEncode(RangePipeConnectionType) + "'";

                DataView dv = new DataView(dataTable, filter, MaxSprinklerCount_FieldName, DataViewRowState.CurrentRows);

                if (dv.Count > 0)
                {
                    AddRows(ref result, dv);
                    return result;
                }
                else
                {
                    // Fallback chain, each step run only when the previous one gave null or no
                    // rows: keep LastRanges with Sprinkler Count -1, then -1 last ranges with the
                    // given count, then both -1, and finally both -1 with the centre connection
                    // type. For example, type Two with 3 last ranges and 8 sprinklers and no
                    // matching rows tries (3, -1, sided) first.
                    result = new Dictionary<int, double>();
                    result = GetDiameters(LastRanges, -1, RangePipeConnectionType);

                    if(result!=null && result.Count>0)
                    {
                        return result;
                    }
                    else
                    {
                        result = new Dictionary<int, double>();
                        result = GetDiameters(-1, SprinklerCount, RangePipeConnectionType);


                        if (result != null && result.Count > 0)
                        {
                            return result;
                        }
                        else
                        {
                            result = new Dictionary<int, double>();
                            result = GetDiameters(-1, -1, RangePipeConnectionType);


                            if (result != null && result.Count > 0)
                            {
                                return result;
                            }
                            else
                            {
                                result = new Dictionary<int, double>();
                                // The last step returns whatever the centre lookup with both
                                // counts at -1 gives, including an empty dictionary or null.
                                return GetDiameters(-1, -1, GlobalConstantsSS.Centre_FieldValue);
                            }
                        }
                    }

                 


                  

                }


             
            }
            catch (Exception ex)
            {


            }


            // Reached only after an exception, since every path inside the try returns.
            return null;







        }



    }
}
