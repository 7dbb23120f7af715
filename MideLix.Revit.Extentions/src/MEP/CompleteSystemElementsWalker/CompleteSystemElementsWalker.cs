namespace MideLix.Revit.Extentions.MEP
{
    public static partial class CompleteSystemElementsWalker
    {
        /// <summary>
        /// The Boolean parameter IsRangePipe reads. It must match the parameter name used in the
        /// project.
        /// </summary>
        public const string RangePipe_ParameterName = "Range Pipe";

        /// <summary>
        /// Aliases share values with earlier members, so ToString on such a value may print either
        /// name.
        /// </summary>
        public enum RangeConnectionType
        {
            Unknown = 0,
            Range,
            RangeSided,
            RangeMixed,
            Centre,
            SplitIndependent,
            Continuous = Range,
            SpitTogether = RangeSided,
            One = Range,
            Two = RangeSided,
            Top = Range,
            Side = RangeSided
        }

        public enum FittingType
        {
            Unknown = 0,
            RangeFitting,
            FlowTee,
            PipeMiddle,
            Transition,
            Elbow,
            Tee,
            Fitting = RangeFitting,
            ECKE = Elbow
        }

        /// <summary>
        /// MainRange and PipeSinkable equal RangePipe, so the form labels them as "Range".
        /// </summary>
        public enum PipeAssignedType
        {
            Unknown = 0,
            RangePipe,
            RangeSecondaryPipe,
            SprinklersRangePipe,
            SprinklerPipe,
            Sprinkler,
            PipeDistribution,
            PipeRiser,
            PipeSinkableVent,
            MainRange = RangePipe,
            PipeSinkable = RangePipe,
            DistributionPipe = PipeDistribution
        }
    }
}
