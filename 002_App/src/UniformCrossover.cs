using System;

public class UniformCrossover : Crossover
{//begin-class

   //probability of exchange for each gene
   private double A;

   //constructors
   public UniformCrossover()
   {//begin-constructor
      this.A = 0.5;
   }//end-constructor

   //constructors
   public UniformCrossover(double probability)
   {//begin-constructor
      this.A = probability;

      return;

   }//end-constructor

   //crossover method
   //there must not be any feasibility problem because the uniform crossover
   //only exchanges genes that are already in between the boundaries
   public override void Cross(ref GaConfig config,
                         Individual parent1, Individual parent2)
   {//begin-method

      int q;

      double temp;

      Individual child1 = new Individual(ref config, parent1);
      Individual child2 = new Individual(ref config, parent2);

      // for each gene a probability of exchange is generated
      // if it falls below the gene probability,
      // the gene is exchanged between the children
      // The pair was already chosen for crossover at the rate CrossoverRate by the caller.
      {
         for (q = 0; q < config.DimensionCount; q++)
         {
            // A is the chance each gene is exchanged, 0.5 by default.
            if (config.Random.NextChance(this.A))
            {
               temp = child1.GetGene(q);

               child1.SetGene(q, child2.GetGene(q));

               child2.SetGene(q, temp);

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

   }//end-method

}//end-class
