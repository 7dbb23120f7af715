using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;

namespace MideLix.Revit.SmartSprinklers
{
    /// <summary>
    /// Process-wide mutable settings and run state shared by all sprinkler commands. Values set by
    /// one command stay in place for the next one.
    /// </summary>
    public static class GlobalConstantsSS
    {
        #region Names and keys

        public const string Common_Name = "Common";
        public const string StandardMain_Name = "Standard";
        public const string Standard_Name = "StandardRPD";
        public const string StandardDPD_Name = "StandardDPD";
        public const string Connect2DistributionNormatives_FolderName = "Normatives";

        public const string DirectConnection_ParameterName = "DirectConnection";
        public const string DirectConnectionOffset_ParameterName = "DirectConnectionOffset";
        public const string RangePipe_ParameterName = "Range Pipe";

        /// <summary>
        /// These must match the column names and cell values of the range table. Centre and Side
        /// are written into RangeDataManager's row filters.
        /// </summary>
        public const string SprinklerCount_FieldName = "Sprinkler Count";
        public const string RangePipeSize_FieldName = "Range Pipe Size";
        public const string Centre_FieldValue = "Centre";
        public const string Sided_FieldValue = "Side";

        public const string SprinklerManagerSchema_Name = "MideLixSprinklerManager";
        /// <summary>
        /// Revit identifies an extensible-storage schema by its GUID. Changing it makes data
        /// already stored under this schema unreachable.
        /// </summary>
        public static readonly Guid SprinklerManagerSchema_GUID = new Guid("7C1E5B2A-3D4F-4A6B-9C8D-1E2F3A4B5C6D");
        public const string ElementData_FieldName = "ElementData";
        public const string AllData_FieldName = "AllData";
        public const string StartPipe_Criteria = "StartPipe";

        public const string GridMainName = "Sprinkler_Distribution_Grid";
        public const string OriginMainName = "Sprinkler_Grid_Origin";
        public const string SprinklerPlanningMarkMainName = "Sprinkler_Planning_Mark";

        /// <summary>
        /// These are built from the constants when the class is first used, e.g.
        /// "M_Sprinkler_Distribution_Grid.rfa".
        /// </summary>
        public static string GridMainFileName = "M_" + GridMainName + ".rfa";
        public static string GridMainFamilyName = "M_" + GridMainName;
        public static string GridTypeName = "M_" + GridMainName;
        public static string OriginFileName = "M_" + OriginMainName + ".rfa";
        public static string OriginFamilyName = "M_" + OriginMainName;
        public static string SprinklerPlanningMarkFileName = "M_" + SprinklerPlanningMarkMainName + ".rfa";
        public static string SprinklerPlanningMarkFamilyName = "M_" + SprinklerPlanningMarkMainName;

        #endregion

        #region Categories

        /// <summary>
        /// Stored as long so they can be compared with the integer value of a category ElementId.
        /// </summary>
        public const long PipeCurves_BuiltInCategoryId = (long)BuiltInCategory.OST_PipeCurves;
        public const long PipeFitting_BuiltInCategoryId = (long)BuiltInCategory.OST_PipeFitting;
        public const long PipingSystem_BuiltInCategoryId = (long)BuiltInCategory.OST_PipingSystem;
        public const long Sprinklers_BuiltInCategoryId = (long)BuiltInCategory.OST_Sprinklers;

        public static List<long> allowedChangeInSpaceCategoriesIdsInt = new List<long> { Sprinklers_BuiltInCategoryId };

        #endregion

        #region Configuration (internal units: feet)

        public static string vzUpResource = "Top_0_0";
        public static string vzDownResource = "Bot_0_0";

        public static double ElevationUpright = 0.0;
        public static double HO = 0.0;
        public static double VO = 0.0;
        /// <summary>
        /// Millimetres divided by 304.8 give feet, e.g. 300 mm ≈ 0.984 ft.
        /// </summary>
        public static double SeparateSprinklersToleranceUp = 300.0 / 304.8;

        public static double ElevationPedant = 0.0;
        public static double HOdown = 0.0;
        public static double VOdown = 0.0;
        public static double SeparateSprinklersToleranceDown = 300.0 / 304.8;

        /// <summary>
        /// 25 mm ≈ 0.082 ft.
        /// </summary>
        public static double Diameter = 25.0 / 304.8;
        public static double DiameterMinDist = 2.0;
        /// <summary>
        /// Computed once at type initialisation: 0.082 × 2 ≈ 0.164 ft (50 mm). Assigning Diameter
        /// or DiameterMinDist later does not update it.
        /// </summary>
        public static double MinHorizontalAndVerticalOffset = Diameter * DiameterMinDist;
        public static double RangePipeSplitCoefficient = 0.0;
        public static double DistributionPipeSplitCoefficient = 0.5;
        /// <summary>
        /// 500 mm ≈ 1.640 ft.
        /// </summary>
        public static double MaxPedantUpright = 500.0 / 304.8;
        public static double RangePipeLengthen = 0.0;
        /// <summary>
        /// 50 mm ≈ 0.164 ft.
        /// </summary>
        public static double MinimalPipeLength = 50.0 / 304.8;

        public static bool DirectConnection_Up = false;
        public static double DirectConnection_Up_Offset = 0.0;
        public static bool DirectConnection_Down = false;
        public static double DirectConnection_Down_Offset = 0.0;

        public static string StandarRange_FullPath = "";
        public static string MainLineSprinklerDirection = "";
        public static string RangePipeConnectionType = "C";

        /// <summary>
        /// These stay null until a configuration assigns them.
        /// </summary>
        public static PipeType Range_PipeType;
        public static PipeType Sprinkler_PipeType;
        public static PipeType Distribution_PipeType;
        public static FamilySymbol Cap_FamilySymbol;
        public static FamilySymbol SprinklerHeadAdaptor_FamilySymbol;

        public static RuleParameterSet SprinklerManeger_RuleParameterSet;
        public static string SprinklerManeger_DocumentPathName = "";

        public static double Delta = 0.0;
        public static double DeltaVertical = 0.0;
        public static double DeltaContourHorizontal = 0.0;
        public static double DeltaContourVertical = 0.0;
        public static double DeltaRangeHorizontalUp = 0.0;
        public static double DeltaRangeVerticalUp = 0.0;
        public static double DeltaRangeHorizontalDown = 0.0;
        public static double DeltaRangeVerticalDown = 0.0;
        /// <summary>
        /// 10 mm ≈ 0.0328 ft.
        /// </summary>
        public static double Tolerance = 10.0 / 304.8;

        #endregion

        #region Run state

        public static string ProceedingRange_Message = "";
        /// <summary>
        /// Null until the first AddWrongElement call creates it.
        /// </summary>
        public static List<Element> WrongElements;
        public static bool ContinueExecution;

        /// <summary>
        /// Ignores null and adds each element at most once. Duplicates are detected by
        /// List.Contains, which uses the element's Equals.
        /// </summary>
        public static void AddWrongElement(Element element)
        {
            if (element == null)
            {
                return;
            }

            WrongElements ??= new List<Element>();
            if (!WrongElements.Contains(element))
            {
                WrongElements.Add(element);
            }
        }

        #endregion

        public static SprinklerDirectionEnum GetMainLineSprinklerDirection()
        {
            // Matching is case-sensitive and only "U" and "D" are recognised. The empty default
            // and anything else give Undefined.
            switch (MainLineSprinklerDirection)
            {
                case "U":
                    return SprinklerDirectionEnum.Up;
                case "D":
                    return SprinklerDirectionEnum.Down;
                default:
                    return SprinklerDirectionEnum.Undefined;
            }
        }

        // The connector direction (BasisZ) of the main-line sprinklers: an upright one connects from below.
        public static XYZ GetMainLineSprinklerDirectionVector()
        {
            // Returns null for Undefined, so callers must check before using the vector.
            switch (GetMainLineSprinklerDirection())
            {
                case SprinklerDirectionEnum.Up:
                    return new XYZ(0, 0, -1);
                case SprinklerDirectionEnum.Down:
                    return XYZ.BasisZ;
                default:
                    return null;
            }
        }
    }
}
