/// <summary>
/// Sets up an optimizer from a Problem passed by ref. It keeps that Problem, zeroes the generation
/// and evaluation counters, and starts startIndex at the problem's PopulationSize. The problem's
/// Encoding then picks the population kind: a plain Population when it is zero, otherwise a
/// RankedPopulation with fronts sorted and crowding assigned from index 0. The second constructor
/// differs only in handing the definition and the values array to the Population constructor in the
/// zero case.
/// </summary>
public sealed class Optimizer
{
        private int generation;
        private int startIndex;
        private int evaluations;
        private Population population;
        private Problem problem;

        public Optimizer(ref Problem definition)
        {
                // In a new instance the field is still null here, so this branch runs in every
                // construction and problem ends up referring to definition.
                if (problem == null)
                {
                        problem = new Problem();
                        problem = definition;
                }
                generation = 0;
                startIndex = problem.PopulationSize;
                evaluations = 0;
                // A zero Encoding gives a plain Population. Otherwise a RankedPopulation is
                // built, with fronts sorted and crowding assigned.
                if ((int)problem.Encoding == 0)
                {
                        population = new Population();
                        return;
                }
                population = new RankedPopulation();
                ((RankedPopulation)population).SortFronts(0);
                ((RankedPopulation)population).AssignCrowding(0);
        }

        public Optimizer(ref Problem definition, double[] values)
        {
                if (problem == null)
                {
                        problem = new Problem();
                        problem = definition;
                }
                generation = 0;
                startIndex = problem.PopulationSize;
                evaluations = 0;
                if ((int)problem.Encoding == 0)
                {
                        population = new Population(ref definition, values);
                        return;
                }
                population = new RankedPopulation();
                ((RankedPopulation)population).SortFronts(0);
                ((RankedPopulation)population).AssignCrowding(0);
        }
}
