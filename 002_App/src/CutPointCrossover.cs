/*
 * Exchanges a contiguous run of genes between two parents, with one or two cut points as set by
 * the constructor. The children start from the parents; in Packing generation mode they are
 * evaluated and the base class's ChooseChildren lets each replace its nearer parent only when
 * better, otherwise the children overwrite the parents outright.
 */
using System;

public class CutPointCrossover : Crossover
{//begin-class

   /// <summary>
   /// Number of cut points; only 1 and 2 are handled, and any other value throws when Cross runs.
   /// </summary>
   private int A;

   // Constructor
   public CutPointCrossover(int points)
   {//begin-constructor
      this.A = points;
      return;

   }//end-constructor

   // Crossover method
   public override void Cross(ref GaConfig config,
                        Individual parent1, Individual parent2)
   {//begin-method

      double temp;
      int cutPoint, secondPoint, q;

      Individual child1 = new Individual(ref config, parent1);
      Individual child2 = new Individual(ref config, parent2);

      switch (this.A)
      {//begin-switch

         case 1:
            cutPoint = (int)config.Random.NextInt(
                                      0, config.DimensionCount-1);

            // Swaps genes 0 through cutPoint inclusive.
            for (q = 0; q <= cutPoint; q++)
            {
               temp = child1.GetGene(q);
               child1.SetGene(q, child2.GetGene(q));
               child2.SetGene(q, temp);
            }
            break;

         case 2:
            cutPoint = (int)config.Random.NextInt(
                                      0, config.DimensionCount - 1);
            do
               secondPoint = (int)config.Random.NextInt(
                                      0, config.DimensionCount - 1);
            while (cutPoint == secondPoint);

            if (cutPoint > secondPoint)
            {
               q = cutPoint;
               cutPoint = secondPoint;
               secondPoint = q;
            }

            // Swaps from the lower point up to but not including the higher; e.g. points 3 and 1
            // are reordered to 1 and 3, exchanging genes 1 and 2.
            for (q = cutPoint; q < secondPoint; q++)
            {
               temp = child1.GetGene(q);
               child1.SetGene(q, child2.GetGene(q));
               child2.SetGene(q, temp);
            }

            break;

         default:
            throw new Exception(Messages.InvalidOption());

      }//end-switch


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


   }//end-method

}//end-class
