/*
 * Three enums for sprinkler direction, pipe type and distribution point; each maps 0 to Undefined,
 * an enum field's default value.
 */
namespace MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses
{
    public enum SprinklerDirectionEnum
    {
        Up = 1,
        Down = 2,
        Undefined = 0
    };

    public enum InserPipeType
    {
        MainPipe = 1,
        ChildPipe = 2,
        Undefined = 0
    }

    public enum DistributionPointType
    {
        Start = 1,
        End = 2,
        Undefined = 0
    }
}
