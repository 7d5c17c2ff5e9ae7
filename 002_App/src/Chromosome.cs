/*
 * Holds a real-valued gene vector and the operators that change it in place: random creation
 * within per-gene bounds, several mutation schemes and, for bin packing, an in-order packing of
 * the genes as item sizes. Genes marked Fixed are rounded after each change, and the
 * value-changing mutations draw new values from config.Bounds or clamp back into it. ComputeBins
 * fills binEnds, freeSpace and weights, which SwapMutation then reads, so packing must be computed
 * on the current genes before a swap. Only the first constructor allocates the bin arrays, and
 * CopyFrom and the bin methods depend on them.
 */
using System;

/// <summary>
/// A solution vector of genes; when the mutation kind is bin packing it also holds the bin
/// layout derived from the genes by ComputeBins.
/// </summary>
public class Chromosome {//begin-class

   /// <summary>
   /// Gene values; ComputeBins reads them as item sizes in packing order.
   /// </summary>
   private double[] genes;

   /// <summary>
   /// Bins in use; set to DimensionCount at construction and to the real count by ComputeBins, and
   /// it limits which entries of the three bin arrays are meaningful.
   /// </summary>
   private int binCount;
   /// <summary>
   /// Per bin, BinCapacity minus the summed sizes packed into it.
   /// </summary>
   private double[] freeSpace;
   /// <summary>
   /// Per bin roulette weight from ComputeBins, normalized to sum 1 when any bin has free space;
   /// full bins get 0, so SwapMutation never picks them.
   /// </summary>
   private double[] weights;
   /// <summary>
   /// Per bin, index of the last gene it holds; bin b spans binEnds[b-1]+1 through binEnds[b], and
   /// bin 0 starts at gene 0.
   /// </summary>
   private int[] binEnds;

   //constructors
   public Chromosome(ref GaConfig config)

   {//begin-constructor

      this.genes = new double[config.DimensionCount];

      // Bin arrays exist only for the bin-packing mutation kind; other chromosomes leave them
      // null.
      if (config.MutationKind == OperatorKind.BinPacking)
      {
         this.binCount = config.DimensionCount;

         this.freeSpace = new double[config.DimensionCount];

         this.weights = new double[config.DimensionCount];

         this.binEnds = new int[config.DimensionCount];

      }


      //the ramdon solution is generated
      for (int i = 0; i < config.DimensionCount; i++)
      {
         this.genes[i] = config.Random.NextUniform(config.Bounds[i, 0], config.Bounds[i, 1]);

         // Adding 0.5 and truncating toward zero rounds a non-negative value to the nearest
         // integer, e.g. 2.6 becomes 3 and 2.4 becomes 2.
         if (config.GeneKinds[i] == ConstraintSpec.Fixed) this.genes[i] = (int)(this.genes[i] + 0.5);

      }//endfor

      return;

   }//end-constructor

   /// <summary>
   /// Copies only the genes; the bin arrays are left null, so bin-packing work needs a chromosome
   /// built by the first constructor.
   /// </summary>
   public Chromosome (ref GaConfig config, Chromosome source)
   {//begin-constructor

      this.genes = new double[config.DimensionCount];

      //the solution is copied
      for (int i = 0; i < config.DimensionCount; i++)
      {
         this.genes[i] = source.genes[i];

      }//end-for

      return;

   }//end-constructor

   // set method
   public void SetGene (int index, double value)
   {//begin-method-set
      this.genes[index] = value;

      return;

   }//end-method-set 

   // get method
   public double this[int index]
   {//begin-method-get

      get { return this.genes[index]; }

      set {}

   }//end-method-get

   public int GetBinCount()
   {//begin-method
      return (this.binCount);

   }//end-method

   public double GetFreeSpace(int bin)
   {//begin-method
      return (this.freeSpace[bin]);

   }//end-method

   public int GetBinEnd(int bin)
   {//begin-method
      return (this.binEnds[bin]);

   }//end-method

   /// <summary>
   /// Tries one gene only: picks a random index and, with probability MutationRate, replaces it by
   /// a fresh uniform draw from its bounds.
   /// </summary>
   public void RandomMutation(ref GaConfig config, int[] mask)
   {//begin-method

      // a random variable is chosen for mutation
      int i = config.Random.NextInt(0, config.DimensionCount);

      // In Standard encoding a nonzero mask entry shields the gene; in All every gene is open; any
      // other encoding leaves the gene untouched.
      if ((config.Encoding == OperatorPhase.Standard && mask[i] == 0) || config.Encoding == OperatorPhase.All)
      {
         if (config.Random.NextChance(config.MutationRate))
         {
            this.genes[i] = config.Random.NextUniform(config.Bounds[i, 0], config.Bounds[i, 1]);

            if (config.GeneKinds[i] == ConstraintSpec.Fixed) this.genes[i] = (int)(this.genes[i] + 0.5);

         }

      }

      return;
   }//end-method

   /// <summary>
   /// Each eligible gene, with probability MutationRate, moves by up to plus or minus
   /// MutationParameters[i]; e.g. gene 5 with step 2 and draw 0.75 becomes 6.5, and with an upper
   /// bound of 6 is clamped to 6.
   /// </summary>
   public void RandomStepMutation(ref GaConfig config, int[] mask)
   {//begin-method

      for (int i = 0; i < config.DimensionCount; i++)
      {
         if ((config.Encoding == OperatorPhase.Standard && mask[i] == 0) || config.Encoding == OperatorPhase.All)
         {
            if (config.Random.NextChance(config.MutationRate))
            {
               this.genes[i] = this.genes[i] + config.MutationParameters[i] * config.Random.NextUniform(-1.0, 1.0);

               // Rounding comes before clamping, so a fixed gene pushed past a non-integer bound
               // ends on that bound.
               if (config.GeneKinds[i] == ConstraintSpec.Fixed) this.genes[i] = (int)(this.genes[i] + 0.5);

               // the new feasibility of the solution is verified
               if (this.genes[i] > config.Bounds[i, 1]) this.genes[i] = config.Bounds[i, 1];

               if (this.genes[i] < config.Bounds[i, 0]) this.genes[i] = config.Bounds[i, 0];

            }//end-if

         }//end-if

      }//end-for

      return;

   }//end-method

   /// <summary>
   /// Polynomial mutation on each eligible gene at rate MutationRate, with distribution index eta
   /// from MutationParameters[0] or 20 when none are given; a larger eta makes steps smaller.
   /// </summary>
   public void PolynomialMutation(ref GaConfig config, int[] mask)
   {//begin-method

      int eta;

      if (config.MutationParameters == null) { eta = 20; }//end-if
      else { eta = (int)config.MutationParameters[0]; }//end-else

      for (int i = 0; i < config.DimensionCount; i++)
      {
         if ((config.Encoding == OperatorPhase.Standard && mask[i] == 0) || config.Encoding == OperatorPhase.All)
         {
            if (config.Random.NextChance(config.MutationRate))
            {
               double minx = config.Bounds[i, 0];
               double maxx = config.Bounds[i, 1];

               // A gene at or below its lower bound has no room for the formula, so it is redrawn
               // uniformly instead.
               if (this.genes[i] > minx)
               {
                  double beta, beta1;
                  // beta1 is the distance to the nearer bound as a fraction of the range; the step
                  // below is at most beta1 times the range either way, so it stays inside the
                  // bounds apart from rounding.
                  if (this.genes[i] - minx < maxx - this.genes[i]) { beta1 = (this.genes[i] - minx) / (maxx - minx); }//end-if
                  else { beta1 = (maxx - this.genes[i]) / (maxx - minx); }//end-else

                  double u = config.Random.NextDouble();
                  // u at or below 0.5 gives beta in [-beta1, 0] and moves the gene down; above it,
                  // beta is in [0, beta1] and moves it up. E.g. range 0..10, gene 2, eta 20, u
                  // 0.25: beta1 = 0.2, temp about 0.5046, beta about -0.032, so the gene becomes
                  // about 1.68.
                  if (u <= 0.5)
                  {
                     double temp = 2.0 * u + (1.0 - 2.0 * u) * Math.Pow((1.0 - beta1), (eta + 1.0));
                     beta = Math.Pow(temp, 1.0 / (eta + 1.0)) - 1.0;

                  }//end-if
                  else
                  {
                     double temp = 2.0 * (1 - u) + 2.0 * (u - 0.5) * Math.Pow((1.0 - beta1), (eta + 1.0));
                     beta = 1.0 - Math.Pow(temp, 1.0 / (eta + 1.0));

                  }//end-else

                  this.genes[i] = this.genes[i] + beta * (maxx - minx);

               }//end-if
               else { this.genes[i] = config.Random.NextUniform(minx, maxx); }//end-else

               // the new feasibility of the solution is verified
               if (config.GeneKinds[i] == ConstraintSpec.Fixed) this.genes[i] = (int)(this.genes[i] + 0.5);

               if (this.genes[i] > config.Bounds[i, 1]) this.genes[i] = config.Bounds[i, 1];

               if (this.genes[i] < config.Bounds[i, 0]) this.genes[i] = config.Bounds[i, 0];

            }//end-if

         }//end-if

      }//end-for

      return;

   }//end-method

   /// <summary>
   /// Single-gene variant: mutates the given index with no mask or rate check, reading eta from
   /// MutationParameters[0] with no default.
   /// </summary>
   public void PolynomialMutation(ref GaConfig config, int index)
   {//begin-method

      double minx;
      double maxx;

      int eta = (int)config.MutationParameters[0];

      minx = config.Bounds[index, 0];
      maxx = config.Bounds[index, 1];

      if (this.genes[index] > minx)
      {
         double beta, beta1;
         if (this.genes[index] - minx < maxx - this.genes[index]) { beta1 = (this.genes[index] - minx) / (maxx - minx); }//end-if
         else { beta1 = (maxx - this.genes[index]) / (maxx - minx); }//end-else

         double u = config.Random.NextDouble();
         if (u <= 0.5)
         {
            double temp = 2.0 * u + (1.0 - 2.0 * u) * Math.Pow((1.0 - beta1), (eta + 1.0));
            beta = Math.Pow(temp, 1.0 / (eta + 1.0)) - 1.0;

         }//end-if
         else
         {
            double temp = 2.0 * (1 - u) + 2.0 * (u - 0.5) * Math.Pow((1.0 - beta1), (eta + 1.0));
            beta = 1.0 - Math.Pow(temp, 1.0 / (eta + 1.0));

         }//end-else

         this.genes[index] = this.genes[index] + beta * (maxx - minx);

      }//end-if
      else { this.genes[index] = config.Random.NextUniform(minx, maxx); }//end-else

      if (config.GeneKinds[index] == ConstraintSpec.Fixed) this.genes[index] = (int)(this.genes[index] + 0.5);

      // the new feasibility of the solution is verified
      if (this.genes[index] > maxx || this.genes[index] < minx)
      {
         // An out-of-range result is replaced by a fresh uniform draw rather than clamped as in
         // the masked overload.
         this.genes[index] = config.Random.NextUniform(minx, maxx);
         if (config.GeneKinds[index] == ConstraintSpec.Fixed) this.genes[index] = (int)(this.genes[index] + 0.5);
      }

      return;

   }//end-method

   /// <summary>
   /// Moves genes between bins: picks two bins by roulette over the weights from ComputeBins, then
   /// swaps one random position with a random gene inside each picked bin.
   /// </summary>
   public void SwapMutation(ref GaConfig config)
   {//begin-method

      int i, position, u, v;
      double pick, temp;

      double sum = 0.0;
      int k = 0;
      position = (int)config.Random.NextUniform(0, config.DimensionCount);
      pick = config.Random.NextUniform(0, 1);
      temp = config.Random.NextUniform(0, 1);
      // binCount marks a pick as not yet found; a pick stays unset when the cumulative weight
      // never reaches its draw, e.g. when every bin is full and all weights are 0.
      u = this.binCount;
      v = this.binCount;
      // Cumulative weights: with weights 0.5, 0, 0.3, 0.2 and pick 0.6, the sum reaches 0.8 at bin
      // 2, so u = 2; zero-weight bins are skipped and the loop stops once both picks are set.
      for (i = 0; i < binCount; i++)
      {
         if (this.weights[i] != 0)
         {
            sum += this.weights[i];
            if ((u == this.binCount) && (sum >= pick))
            {
               u = i;
               if (v < this.binCount) break;
            }

            if ((v == this.binCount) && (sum >= temp))
            {
               v = i;
               if (u < this.binCount) break;
            }

         }

      }

      if (u < this.binCount)
      {
         if (u != 0)
         {
            // Truncates a uniform draw between binEnds[u-1]+1 and binEnds[u]+1 to get a gene index
            // inside bin u.
            k = (int)config.Random.NextUniform(binEnds[u - 1] + 1, binEnds[u] + 1);
         }
         else
         {
            k = (int)config.Random.NextUniform(0, binEnds[0] + 1);
         }

         pick = this.genes[position];
         this.genes[position] = this.genes[k];
         this.genes[k] = pick;
      }

      // The second swap reuses the same position, so the gene there may move twice.
      if (v < this.binCount)
      {
         if (v != 0)
         {
            k = (int)config.Random.NextUniform(binEnds[v - 1] + 1, binEnds[v] + 1);
         }
         else
         {
            k = (int)config.Random.NextUniform(0, binEnds[0] + 1);
         }

         pick = this.genes[position];
         this.genes[position] = this.genes[k];
         this.genes[k] = pick;
      }

      return;

   }//end-method

   /// <summary>
   /// Packs genes in order into bins of capacity BinCapacity, records each bin's end and free
   /// space, and returns a fitness parameter.
   /// </summary>
   public double ComputeBins(ref GaConfig config)
   {//begin-method

      double sum = 0.0;
      double H = 0.0;
      double fparam;
      int i;
      int num = 0;

      for (i = 0; i < config.DimensionCount; i++)
      {
         // H keeps the load before the current gene, so an overflowing bin records its free space
         // without that gene.
         H = sum;
         sum += this.genes[i];
         if (sum > config.BinCapacity)
         {
            // Stepping i back retries the overflowing gene as the first item of a new bin; e.g.
            // capacity 10 and genes 4, 5, 3, 6 close bin 0 at index 1 with free space 1, then bin
            // 1 holds genes 2 and 3 with free space 1.
            i--;
            this.binEnds[num] = i;
            this.freeSpace[num] = config.BinCapacity - H;
            num++;
            sum = 0.0;
         }

      }

      // Closes the last bin, which the loop leaves open.
      if (sum != 0)
      {
         this.binEnds[num] = config.DimensionCount - 1;
         this.freeSpace[num] = config.BinCapacity - sum;
         num++;
      }
      this.binCount = num;

      fparam = 0.0;
      sum = 0.0;
      num = 0;
      while (num < this.binCount)
      {
         // Full bins add nothing and get weight 0; others add sqrt(free/capacity) + 1/binCount and
         // weight sqrt(1/free), so fuller bins weigh more. In the example each bin adds about
         // 0.816, giving fparam about 1.633 / 3 = 0.544 and weights 0.5 each.
         if (this.freeSpace[num] != 0.0)
         {
            fparam += Math.Sqrt(this.freeSpace[num] / config.BinCapacity) + ((double)1.0 / this.binCount);
            this.weights[num] = Math.Sqrt(1.0 / this.freeSpace[num]);
            sum += this.weights[num];
         }
         else this.weights[num] = 0.0;

         num++;

      }

      fparam = fparam / ((double)this.binCount + 1.0);

      // Skipping normalization when every bin is full avoids dividing by zero and leaves all
      // weights 0.
      if (sum != 0.0)
      {
         num = 0;
         while (num < this.binCount)
         {
            this.weights[num] = this.weights[num] / sum;
            num++;
         }

      }

      return fparam;

   }//end-method

   /// <summary>
   /// Copies genes and, in bin-packing mode, the bin layout into this chromosome's existing arrays,
   /// and returns this so the call can be chained.
   /// </summary>
   public Chromosome CopyFrom(ref GaConfig config, Chromosome source)
   {//begin-method

      // the solution is loaded
      for (int i = 0; i < config.DimensionCount; i++)
         this.genes[i] = source.genes[i];

      if (config.MutationKind == OperatorKind.BinPacking)
      {
         this.binCount = source.binCount;

         // Only the first binCount entries are meaningful, so only those are copied.
         for (int i = 0; i < this.binCount; i++)
         {
            this.freeSpace[i] = source.freeSpace[i];
            this.weights[i] = source.weights[i];
            this.binEnds[i] = source.binEnds[i];

         }
      }

      return (this);

   }//end-method

}//end-class
