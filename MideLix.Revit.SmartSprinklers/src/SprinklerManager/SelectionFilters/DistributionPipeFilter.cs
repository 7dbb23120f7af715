/*
 * Selection filter that accepts an element when it passes the base category check and
 * SprinklerManager.IsRangePipe does not report it as a range pipe; an exception from either check
 * is swallowed, and the element is rejected.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using MideLix.ElementUtils.SelectionFilter;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.SelectionFilters;

public class DistributionPipeFilter : MideLix.ElementUtils.SelectionFilter.ElementCategoryFilter
{
    public DistributionPipeFilter(BuiltInCategory[] allowedCategories, bool chekForInstance = false) : base(
        allowedCategories, chekForInstance, null)
    {
    }


    public override bool AllowElement(Element element)
    {
        try
        {
            if (base.AllowElement(element))
            {
                // The as cast hands null to IsRangePipe when the element is not a Pipe.
                if (SprinklerManager.IsRangePipe(element as Pipe))
                    return false;
                return true;
            }
        }
        catch (Exception)
        {
            // ignored
        }

        return false;
    }
}
