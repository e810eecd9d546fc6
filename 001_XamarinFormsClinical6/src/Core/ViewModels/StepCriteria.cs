/*
 * Decides whether one stored answer satisfies one condition. The constructor parses the field id,
 * and Matches looks up that answer in the collected answers and applies the operator from the
 * table. NextStep requires all of its conditions to match before its target is chosen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    /// <summary>
    /// StepCriteria specifies predicate criteria for matching with user input values
    /// </summary>
    public class StepCriteria : IHaveMatch
    {
        private readonly string _value;
        private readonly int _fieldId;
        private string _operator;
        
        /// <summary>
        /// In each entry a is the user's answer and b the expected value. For ∈ and ∉ the answer is
        /// split on commas and compared as whole items, so "2,4" ∈ "4" is true but "14" ∈ "4" is
        /// false.
        /// </summary>
        private Dictionary<string,Func<IComparable, IComparable, bool>> operators =
            new Dictionary<string, Func<IComparable, IComparable, bool>>{
                {"<", (IComparable a, IComparable b) => a.CompareTo(b) < 0},
                {"<=", (IComparable a, IComparable b) => a.CompareTo(b) <= 0},
                {">", (IComparable a, IComparable b) => a.CompareTo(b) > 0},
                {">=", (IComparable a, IComparable b) => a.CompareTo(b) >= 0},
                {"=", (IComparable a, IComparable b) => a.Equals(b)},
                {"<>", (IComparable a, IComparable b) => !a.Equals(b)},
                {"∈", (IComparable a, IComparable b) => a.ToString().Split(',').Contains(b)},
                {"∉", (IComparable a, IComparable b) => !a.ToString().Split(',').Contains(b)},
            };

        public StepCriteria(string fieldId, string op, string value)
        {
            // fieldId must be integer text; anything else throws FormatException when the
            // condition is built.
            _fieldId = Int32.Parse(fieldId);
            _operator = op;
            _value = value;
        }

        public bool Matches(IDictionary<int, string> fieldValues)
        {
            // A missing or null answer fails every operator, including <> and ∉.
            if (!fieldValues.ContainsKey(_fieldId) || fieldValues[_fieldId] == null) return false;
            // Numbers compare as numbers ("10" > "7"); a list of answers stays text for ∈ and ∉.
            if (_operator != "∈" && _operator != "∉"
                && double.TryParse(fieldValues[_fieldId], NumberStyles.Float, CultureInfo.InvariantCulture, out double answer)
                && double.TryParse(_value, NumberStyles.Float, CultureInfo.InvariantCulture, out double expected))
            {
                // Both sides are boxed doubles here, so "=" treats "5" and "5.0" as equal.
                return operators[_operator](answer, expected);
            }
            // Used when either side is not a number. String CompareTo is culture-sensitive, and an
            // operator missing from the table throws KeyNotFoundException.
            return operators[_operator](fieldValues[_fieldId],_value);
        }
    }
}
