/*
 * Checks that every range of sprinklers sits in a single space and stores that space's unique id
 * on the range. It also matches a sprinkler connector to the closest spud connector that is not a
 * transition fitting.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using MideLix.Licensing;
using MideLix.ElementExtentions;
using MideLix.Geometry;
using MideLix.ElementUtils;
using MideLix.MepUtils;
using MideLix.Revit.UnitUtilities;
using MideLix.Revit.Extentions;
using Document = Autodesk.Revit.DB.Document;
//For consts and processes for inserting into the model.
namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertData
    {
        //--Proceed
        internal bool CheckConturesSprinklersSpaces()
        {
            try
            {
                foreach (InsertDataItemLine itemLine in Items)
                {
                    foreach (InsertDataItemRange idItemRange in itemLine.ItemsRanges)
                    {
                        // Collects the distinct space unique ids of the range's sprinklers. For
                        // example, sprinklers in spaces A, A and B give [A, B], which fails the
                        // check below.
                        List<string> spaceUids = idItemRange.ItemSprinklers.Select(item =>                        
                        new { 
                            item, 
                            se = item.Sprinkler.GetSpace(null, false) 
                        })
                        .Select(item => new { item, uid = item.se.UniqueId })
                        .Select(item => item.uid)
                        .Distinct()
                        .ToList();

                        // Only a range wholly inside one space passes; a range with no sprinklers
                        // gives zero ids and fails too.
                        if (spaceUids.Count == 1)
                        {
                            idItemRange.SpatialElementId = spaceUids[0];
                        }
                        else
                        {
                            // The first failing range stops the whole check. Ranges before it keep
                            // the id already written, and ranges after it get none.
                            UtilitiesSS.ShowMessage("message015", true);
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
            }

            // Reached only after an exception, which is swallowed without a message; a space
            // lookup returning null lands here.
            return false;
        }

        //Spud conectors
        private static Connector GetSpudConnector(Connector connSprinkler, List<Connector> spudConns)
        {
            // Owners that are not family instances count as Undefined and stay candidates; only
            // transition parts are dropped before ordering by distance. For example, connectors at
            // distances 0.5 (transition), 1.2 and 2.0 return the one at 1.2.
            var nearest = spudConns.Select(item => new
            {
                item,
                dist = connSprinkler.Origin.DistanceTo(item.Origin)
            })
            .Select(item => new
            {
                item.item,
                item.dist,
                fi = item.item.Owner as FamilyInstance,
            })
            .Select(item => new
            {
                item.item,
                item.dist,
                item.fi,
                fs = item.fi?.Symbol
            })
            .Select(item => new
            {
                item.item,
                item.dist,
                item.fi,
                item.fs,
                pt = item.fs == null ? PartType.Undefined : item.fs.GetPartType()
            })
            .Where(item => item.pt != PartType.Transition)
            .OrderBy(item => item.dist).Select(item => new
            {
                pt = item.pt,
                dist = item.dist,
                item = item.item
            })
            .FirstOrDefault();

            // The caller must supply at least one non-transition connector, otherwise nearest is
            // null.
            return nearest.item;
        }
    }
}
