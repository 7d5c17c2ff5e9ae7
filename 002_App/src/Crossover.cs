/// <summary>
/// Base for crossovers that write offspring back into the two parents.
/// </summary>
public abstract class Crossover
{//begin-class

   public abstract void Cross(ref GaConfig config, Individual parent1,
                            Individual parent2);

   protected void ChooseChildren(ref GaConfig config, Individual parent1,
                      Individual parent2, Individual child1, Individual child2)
   {//begin-method

      double[] distances = new double[4];

      //1 = distance between offspring 1 and  parent 1
      //2 = distance between offspring 2 and  parent 1
      //3 = distance between offspring 1 and  parent 2
      //4 = distance between offspring 2 and  parent 2

      // the distances are calculated

      for (int i = 0; i < config.DimensionCount; i++)
      {
         distances[0] = distances[0] + ((parent1[i] - child1[i]) * (parent1[i] - child1[i]));
         distances[1] = distances[1] + ((parent1[i] - child2[i]) * (parent1[i] - child2[i]));
         distances[2] = distances[2] + ((parent2[i] - child1[i]) * (parent2[i] - child1[i]));
         distances[3] = distances[3] + ((parent2[i] - child2[i]) * (parent2[i] - child2[i]));
                 
      }//end-for

      // each offspring replaces its nearest parent when it is better

      if (distances[0] + distances[3] <= distances[1] + distances[2])
      {
         // Parents are replaced in place only when IsBetter holds for the child over its paired
         // parent.
         if (parent1.IsBetter(ref config, child1, parent1))
         {
            for (int i = 0; i < config.DimensionCount; i++)
               parent1.SetGene(i, child1[i]);

         }//end-if

         if (parent1.IsBetter(ref config, child2, parent2))
         {
            for (int i = 0; i < config.DimensionCount; i++)
               parent2.SetGene(i, child2[i]);

         }//end-if

      }//end-if
      else
      {
         if (parent1.IsBetter(ref config, child2, parent1))
         {
            for (int i = 0; i < config.DimensionCount; i++)
               parent1.SetGene(i, child2[i]);

         }//end-if

         if (parent1.IsBetter(ref config, child1, parent2))
         {
            for (int i = 0; i < config.DimensionCount; i++)
               parent2.SetGene(i, child1[i]);

         }//end-if

      }//end-if

      return;

   }//end-method

}//end-class
