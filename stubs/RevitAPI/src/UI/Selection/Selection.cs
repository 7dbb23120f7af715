// Revit API stand-in (stubs/RevitAPI): Autodesk.Revit.UI.Selection.Selection (prompts read the answer from standard input)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private static readonly ConditionalWeakTable<Document, List<ElementId>> SelectedIds = new ConditionalWeakTable<Document, List<ElementId>>();

        private static readonly char[] Separators = { ' ', ',', ';', '\t' };

        private readonly Document _document;

        internal Selection(Document document)
        {
            _document = document;
        }

        private List<ElementId> Current => SelectedIds.GetValue(_document, d => new List<ElementId>());

        public ICollection<ElementId> GetElementIds()
        {
            return new List<ElementId>(Current);
        }

        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            if (elementIds == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(elementIds));
            }

            Current.Clear();
            foreach (ElementId id in elementIds)
            {
                if (!Current.Contains(id))
                {
                    Current.Add(id);
                }
            }
        }

        public Reference PickObject(ObjectType objectType)
        {
            return PickObject(objectType, null, "Select an element (element id):");
        }

        public Reference PickObject(ObjectType objectType, string statusPrompt)
        {
            return PickObject(objectType, null, statusPrompt);
        }

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter)
        {
            return PickObject(objectType, selectionFilter, "Select an element (element id):");
        }

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            while (true)
            {
                // The element id, and where on it the user clicks (x y z), by default its middle.
                string[] answer = Ask(statusPrompt);
                double[] at = answer.Skip(1).Select(word => double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : double.NaN).ToArray();
                if (answer.Length != 1 && (answer.Length != 4 || at.Any(double.IsNaN)))
                {
                    Console.WriteLine("Answer with one element id, and x y z where it is picked if it matters.");
                    continue;
                }

                Element element = FindAllowedElement(answer[0], selectionFilter);
                if (element != null)
                {
                    Curve curve = (element.Location as LocationCurve)?.Curve;
                    XYZ point = at.Length == 3 ? new XYZ(at[0], at[1], at[2]) : null;
                    return new Reference(element.Id, point != null && curve != null ? curve.Project(point).XYZPoint
                        : point ?? (element.Location as LocationPoint)?.Point ?? curve?.Evaluate(0.5, true));
                }
            }
        }

        public IList<Reference> PickObjects(ObjectType objectType)
        {
            return PickObjects(objectType, null, "Select elements (element ids):");
        }

        public IList<Reference> PickObjects(ObjectType objectType, string statusPrompt)
        {
            return PickObjects(objectType, null, statusPrompt);
        }

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter)
        {
            return PickObjects(objectType, selectionFilter, "Select elements (element ids):");
        }

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            while (true)
            {
                List<Reference> references = new List<Reference>();
                foreach (string word in Ask(statusPrompt))
                {
                    Element element = FindAllowedElement(word, selectionFilter);
                    if (element == null)
                    {
                        references = null;
                        break;
                    }
                    references.Add(new Reference(element));
                }

                if (references != null)
                {
                    return references;
                }
            }
        }

        public XYZ PickPoint()
        {
            return PickPoint("Pick a point (x y z):");
        }

        public XYZ PickPoint(string statusPrompt)
        {
            while (true)
            {
                string[] answer = Ask(statusPrompt);
                double[] coordinates = new double[3];
                if (answer.Length == 3
                    && double.TryParse(answer[0], NumberStyles.Float, CultureInfo.InvariantCulture, out coordinates[0])
                    && double.TryParse(answer[1], NumberStyles.Float, CultureInfo.InvariantCulture, out coordinates[1])
                    && double.TryParse(answer[2], NumberStyles.Float, CultureInfo.InvariantCulture, out coordinates[2]))
                {
                    return new XYZ(coordinates[0], coordinates[1], coordinates[2]);
                }

                Console.WriteLine("Answer with three numbers: x y z (feet).");
            }
        }

        // Writes the prompt, reads one line; an empty line or the end of input is Esc.
        private static string[] Ask(string statusPrompt)
        {
            Console.WriteLine(statusPrompt);
            string line = Console.In.ReadLine();
            if (string.IsNullOrWhiteSpace(line))
            {
                throw new Autodesk.Revit.Exceptions.OperationCanceledException();
            }

            return line.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
        }

        private Element FindAllowedElement(string word, ISelectionFilter selectionFilter)
        {
            if (!long.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out long value))
            {
                Console.WriteLine("\"" + word + "\" is not an element id.");
                return null;
            }

            Element element = _document.GetElement(new ElementId(value));
            if (element == null)
            {
                Console.WriteLine("There is no element " + value + ".");
                return null;
            }
            if (selectionFilter != null && !selectionFilter.AllowElement(element))
            {
                Console.WriteLine("Element " + value + " cannot be selected here.");
                return null;
            }

            return element;
        }
    }
}
