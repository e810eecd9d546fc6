using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms.Clinical6.Core.Models;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class AlwaysMatches : IHaveMatch
    {
        public bool Matches(IDictionary<int, string> fieldValues) => true;
    }

    /// <summary>
    /// Specifies a next step and boolean evaluation criteria to determine whether it should be presented to the user.
    /// </summary>
    public class NextStep : IHaveMatch
    {
        public int Next { get; }
        public List<IHaveMatch> Criteria { get; } = new List<IHaveMatch>();

        public NextStep(int next, IReadOnlyCollection<NextConditionDto> conditions)
        {
            Next = next;
            if (conditions == null || conditions.Count == 0)
            {
                Criteria.Add(new AlwaysMatches());
            }
            else
            {
                conditions.ToList().ForEach((c) =>
                {
                    Criteria.Add(new StepCriteria(c.Criteria, c.Operator, c.Value));
                });
            }
        }

        /// <summary>
        /// Determines whether all of the predicate criteria match the given user inputs.
        /// </summary>
        /// <returns>`true` if all criteria match</returns>
        public bool Matches(IDictionary<int, string> fieldValues) => Criteria.All(criterion => criterion.Matches(fieldValues));
    }
    
}
