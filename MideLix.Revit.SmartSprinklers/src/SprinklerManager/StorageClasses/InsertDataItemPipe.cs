/*
 * Pairs a Revit pipe with an InserPipeType value; the constructor stores both in public, mutable
 * fields.
 */
using MideLix.Utilities;
using Autodesk.Revit.DB.Plumbing;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;

public class InsertDataItemPipe
{
    public Pipe ItemPipe;
    public InserPipeType ItemPipeType;

    public InsertDataItemPipe(Pipe ItemPipe, InserPipeType ItemPipeType)
    {
        this.ItemPipe = ItemPipe;
        this.ItemPipeType = ItemPipeType;
    }
}
