/*
 * Selection filter that accepts an element only when it passes the base category check, its
 * range-pipe boolean parameter reads true, and SprinklerManager.AdditionalCheck also accepts it;
 * an exception from any of these is caught and counts as a rejection.
 */
using System;
using Autodesk.Revit.DB;
using MideLix.ElementUtils;
using MideLix.ElementUtils.SelectionFilter;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.SelectionFilters;

public class RangePipeFilter : MideLix.ElementUtils.SelectionFilter.ElementCategoryFilter
{
    public RangePipeFilter(BuiltInCategory[] allowedCategories, bool chekForInstance = false) : base(allowedCategories,
        chekForInstance, null)
    {
    }

    public override bool AllowElement(Element element)
    {
        try
        {
            if (base.AllowElement(element))
            {
                // The checks run in order and stop at the first failure, so AdditionalCheck only
                // runs for elements already flagged as range pipes.
                if (ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(element,
                        GlobalConstantsSS.RangePipe_ParameterName))
                {
                    if (!SprinklerManager.AdditionalCheck(element)) return false;
                    return true;
                }
            }
        }
        catch (Exception)
        {
            // ignored
        }

        return false;
    }
}
