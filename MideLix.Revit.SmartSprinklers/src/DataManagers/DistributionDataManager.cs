/*
 * Loads a table of distribution pipe sizes and answers diameter lookups keyed by sprinkler count
 * and range pipe connection type. Init must run first: it relies on the base class to fill
 * dataTable and dataReader, then adds a Diameter column holding each size converted to API units.
 * The GetDiameters overloads filter that table into a dictionary from Max Sprinkler Count to
 * diameter, reading rows in ascending Max Sprinkler Count order. GetDiameter then hands that
 * dictionary to SprinklerManager to pick one diameter for a given count.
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
using static MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker;

namespace MideLix.Revit.SmartSprinklers.DataManagers
{

    public class DistributionDataManager: TableDataManager
    {
        /// <summary>
        /// Column read from the data file, in its display units; Value_FieldName names the added
        /// column holding the same sizes in API units, and only that column is returned by the
        /// lookups.
        /// </summary>
        string ValueRead_FieldName = "Distribution Pipe Size";
        string Value_FieldName = "Diameter";


        string SprinklerCount_FieldName = "Sprinkler Count";
        string RangePipeConnectionType_FieldName = "Range Pipe Connection Type";
        /// <summary>
        /// Sort and key column: each matching row adds one entry keyed by this value, so two
        /// matching rows with the same Max Sprinkler Count make Dictionary.Add throw and the lookup
        /// return null.
        /// </summary>
        string MaxSprinklerCount_FieldName = "Max Sprinkler Count";

        public DistributionDataManager(Autodesk.Revit.UI.UIApplication uiApp, string fileName) : base(uiApp, fileName)
        {
        }



        public override bool Init()
        {
            try
            {
                if (!base.Init())
                    return false;




                dataTable.Columns.Add(Value_FieldName, typeof(double));


                // The display unit comes from the reader's parameter info so every row is
                // converted with the same unit; with no info for the size column the table cannot
                // be converted and Init fails.
                DataReaderParameterInfo parameterInfo = dataReader.GetParameterInfo(ValueRead_FieldName);

                if (parameterInfo == null)
                    return false;


                ForgeTypeId displayUnitType = parameterInfo.displayUnitType;





                foreach (DataRow row in dataTable.Rows)
                {
                    // A row whose size is not a double makes this cast throw, which ends in the
                    // catch block and a false return.
                    double val = (double)row[ValueRead_FieldName];
                    row[Value_FieldName] = MyUnit.CovertToAPI(val, displayUnitType);
                }






                return true;
            }
            catch (Exception ex)
            {


            }

            return false;
        }




        public Dictionary<int, double> GetDiameters(int SprinklerCount, string RangePipeConnectionType)
        {


            try
            {
                Dictionary<int, double> result = new Dictionary<int, double>();




                // Both clauses are built by GetString4RowFilter, and the matches are returned even
                // when there are none, as an empty dictionary.
                string filter = DataSetUtilities.GetString4RowFilter(SprinklerCount_FieldName, SprinklerCount);
                filter += " AND " + DataSetUtilities.GetString4RowFilter(RangePipeConnectionType_FieldName, RangePipeConnectionType);

                DataView dv = new DataView(dataTable, filter, MaxSprinklerCount_FieldName, DataViewRowState.CurrentRows);

                foreach (DataRowView row in dv)
                {
                    result.Add((int)row[MaxSprinklerCount_FieldName], (double)row[Value_FieldName]);
                }


                return result;
            }
            catch (Exception ex)
            {


            }


            // Reached only after an exception, since every path inside the try returns.
            return null;







        }


        public Dictionary<int, double> GetDiameters(RangeConnectionType rangeConnectionType, int SprinklerCount)
        {


            try
            {
                Dictionary<int, double> result = new Dictionary<int, double>();


                string _RangePipeConnectionType = "";
                // Only connection types One and Two map to a field value (centre and sided); any
                // other value leaves the string empty and the method returns null.
                switch (rangeConnectionType)
                {
                    case RangeConnectionType.One:
                        _RangePipeConnectionType = GlobalConstantsSS.Centre_FieldValue;
                        break;
                    case RangeConnectionType.Two:
                        _RangePipeConnectionType = GlobalConstantsSS.Sided_FieldValue;
                        break;
                    default:
                        break;
                }

                if(string.IsNullOrEmpty(_RangePipeConnectionType)) 
                    return null;
 



                // Exact match on the sprinkler count and on the quoted connection type text; the
                // view sorts matches by Max Sprinkler Count.
                string filter = "[" + SprinklerCount_FieldName + "] = " + DataSetUtilities.SqlEncode(SprinklerCount.ToString());
                filter += " AND [" + RangePipeConnectionType_FieldName + "] = '" + DataSetUtilities.SqlEncode(_RangePipeConnectionType)+"'";

                DataView dv = new DataView(dataTable, filter, MaxSprinklerCount_FieldName, DataViewRowState.CurrentRows);

                if(dv.Count>0)
                {
                    AddRows(ref result, dv);

                    return result;
                }
                else
                {
                    result = new Dictionary<int, double>();
                    // With no row for this count and type, for example type Two with count 7, the
                    // lookup falls back to the rows stored with Sprinkler Count -1 and the centre
                    // connection type.
                    return GetDiameters(-1, GlobalConstantsSS.Centre_FieldValue); 
                }






              
            }
            catch (Exception ex)
            {


            }


            return null;







        }



        private void AddRows(ref Dictionary<int, double> result, DataView dv)
        {
            foreach (DataRowView row in dv)
            {
                result.Add((int)row[MaxSprinklerCount_FieldName], (double)row[Value_FieldName]);
            }
        }


        public double GetDiameter(RangeConnectionType rangeConnectionType, int SprinklerCountOnRange, int SprinklerCount)
        {
            // -100 comes back when the lookup fails or finds no rows, so callers can tell a failed
            // lookup from a real diameter.
            double result = -100;
            Dictionary<int, double> Diameters = this.GetDiameters(rangeConnectionType, SprinklerCountOnRange);

            if (Diameters == null || Diameters.Count == 0)
                return result;


            MideLix.Revit.Extentions.Utilities.Utilities.SetLastKey(ref Diameters, 9999);

            result = SprinklerManager.SprinklerManager.GetDiameter(Diameters, SprinklerCount);




            return result;
        }




    }
}
