/*
 * Simulated binary crossover: each gene, with a per-gene probability, has its two differing parent
 * values spread symmetrically about their mean by a random factor whose distribution index is
 * CrossoverParameters[1], or 10 when none are given. The results then compete with the parents
 * through ChooseChildren in Packing mode, or else overwrite them.
 */
using System;

public class SimulatedBinaryCrossover : Crossover
{//begin-class

   //probability of crossover for each gene
   private double A;

   //constructors
   public SimulatedBinaryCrossover()
   {//begin-constructor
      this.A = 0.5;
   }//end-constructor

   //constructors
   public SimulatedBinaryCrossover(double probability)
   {//begin-constructor

      this.A = probability;

      return;

   }//end-constructor

   //crossover method
   public override void Cross(ref GaConfig config,
                            Individual parent1, Individual parent2)
   {//begin-method

      int q;

      double y, yi, ys, exp, beta, temp;

      Individual child1 = new Individual(ref config, parent1);
      Individual child2 = new Individual(ref config, parent2);

      if (config.CrossoverParameters == null) temp = 10.0;
      else temp = config.CrossoverParameters[1];

      // The pair was already chosen for crossover at the rate CrossoverRate by the caller.
      {
         for (q = 0; q < config.DimensionCount; q++)
         {
            if (config.Random.NextChance(this.A))
            {
               // Nearly equal values are left as they are, since the spread below is built on
               // their difference.
               if (Math.Abs(child1[q] - child2[q]) >= 1E-10)
               {
                  // calculates the beta value for the simulated binary crossover
                  double xmin = config.Bounds[q, 0];
                  double xmax = config.Bounds[q, 1];

                  if (child2[q] > child1[q])
                  {
                     yi = child1[q];
                     ys = child2[q];
                  }
                  else
                  {
                     yi = child2[q];
                     ys = child1[q];
                  }

                  // beta uses the bound nearer the pair, at distance d, as (ys - yi) / ((ys - yi)
                  // + 2d); the largest exp the draw below can give is 1 / beta, which widens the
                  // pair by exactly d on each side, so children stay inside the bounds.
                  if ((yi - xmin) > (xmax - ys)) { beta = (ys - yi) / (2.0 * xmax - ys - yi); }//end-if
                  else { beta = (ys - yi) / (ys + yi - 2.0 * xmin); }//end-else

                  double u = config.Random.NextDouble() * (2.0 - Math.Pow(beta, temp + 1.0));

                  // E.g. bounds 0..10, parents 4 and 6, index 10: beta = 0.2, and a draw of 0.25
                  // gives u about 0.5 and exp about 0.939, so the children are about 4.06 and
                  // 5.94.
                  if (u <= 1.0) { exp = Math.Pow(u, 1.0 / (temp + 1.0)); }//end-if
                  else { exp = Math.Pow(1.0 / (2.0 - u), 1.0 / (temp + 1.0)); }//end-else


                  //the two new children are generated
                  y = 0.5 * (yi + ys - exp * (ys - yi));
                  if (config.GeneKinds[q] == ConstraintSpec.Fixed) y = (int)(y + 0.5);
                  child1.SetGene(q, y);

                  y = 0.5 * (yi + ys + exp * (ys - yi));
                  if (config.GeneKinds[q] == ConstraintSpec.Fixed) y = (int)(y + 0.5);
                  child2.SetGene(q, y);

               }//end-if

            }//end-if

         }// end-for

         if (config.GenerationModel == RepairMode.Packing)
         {
            child1.Evaluate(ref config);

            child2.Evaluate(ref config);

            ChooseChildren(ref config,
               parent1, parent2, child1, child2);

            return;

         }//endif


         for (q = 0; q < config.DimensionCount; q++)
         {
            parent1.SetGene(q, child1.GetGene(q));

            parent2.SetGene(q, child2.GetGene(q));

         }//end-for

      }//end-if

      return;

   }//end-method

}//end-class
