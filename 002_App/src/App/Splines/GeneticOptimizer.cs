/*
 * Runs a genetic algorithm over a vector of real parameters and writes the best values it finds
 * back into caller-visible arrays. Active parameters become genes in a normalized 0..1 range and
 * are mapped back to their real bounds, snapped to whole-number steps where a step is integral.
 * Start works on the object's own arrays and its fitness delegate. StartRaw takes caller-supplied
 * arrays, and both of these go through RunCore. StartRaw101 builds its own configuration and
 * repeats rounds, escalating when progress stalls. Each entry point first passes a license check,
 * and runState keeps a second run from starting while one is in progress.
 */
using System;
using bb;
using DordeNor;
using DordeNor.GA;
using Security;
namespace App.Splines
{
	internal class GeneticOptimizer : IGeneticAlgorithms, IParameterOptimization, IDisposable
	{
		/// <summary>
		/// Set once by ReleaseResources so that repeated Dispose or finalizer calls do nothing
		/// more.
		/// </summary>
		private bool disposed;

		private DataRecord criteriaData;

		/// <summary>
		/// Passed by reference to RunCore as maximize: any value above 0 selects maximization and 0
		/// selects minimization.
		/// </summary>
		private byte objective = 1;

		/// <summary>
		/// Length of every per-parameter array; the constructor fixes it at no less than 1.
		/// </summary>
		private int capacity;

		/// <summary>
		/// Passed by reference as the dimension, so it sets how many genes RunCore builds; its
		/// setter caps it at capacity.
		/// </summary>
		private int activeDimension;

		private int offset;

		private double[] parameters;

		private double[] lowerBounds;

		private double[] upperBounds;

		/// <summary>
		/// Passed to RunCore as the step array: a whole-number entry makes that parameter discrete
		/// in steps of that size, and any other value leaves it continuous.
		/// </summary>
		private double[] gradients;

		/// <summary>
		/// A nonzero entry makes the parameter a searched gene; zero keeps it fixed.
		/// </summary>
		private byte[] activeFlags;

		private byte[] typeFlags;

		/// <summary>
		/// Working buffer for a run: Start seeds it from parameters, RunCore normalizes it, and it
		/// carries the best decoded values.
		/// </summary>
		private double[] bestValues;

		private double bestFitness;

		private byte[] states;

		private byte converged;

		/// <summary>
		/// Checked in the run loops together with the caller's abort flag; ReleaseResources sets
		/// it, so disposing ends a run at its next check.
		/// </summary>
		private byte abort;

		/// <summary>
		/// Passed to RunCore as the pause flag: while it is above 0, the loop sleeps in one-second
		/// steps.
		/// </summary>
		private byte restart;

		private StoppingCriteriaAdapter stoppingCriteria;

		private TargetFunctionCall fitnessFunction;

		/// <summary>
		/// Negative return codes of the start methods; 0 means the run completed.
		/// </summary>
		private const int ErrorNotLicensed = -1;

		private const int ErrorNoTargetFunction = -2;

		private const int ErrorDimension = -3;

		private const int ErrorAlreadyRunning = -4;

		private const int ErrorReserved = -5;

		private const int ErrorGeneral = -100;

		private const int ErrorArithmetic = -101;

		private License.LicenseCheck licenseCheck = new License.LicenseCheck();

		private int populationSize = 100;

		private int generations = 120;

		private double crossoverRate = 0.9;

		private double mutationRate = 0.1;

		private const int PrimaryProduct = 1;

		private const int SecondaryProduct = 9;

		private byte storePopulation;

		private double[,] populationData;

		/// <summary>
		/// These four fields are static, so license state is shared by every instance.
		/// </summary>
		private static bool nameLicensed = false;

		private static bool keyLicensed = false;

		private static string licenseName = Messages.Empty();

		private static string licenseKey = Messages.Empty();

		private static string primaryLicenseData = Messages.Empty();

		private static string secondaryLicenseData = Messages.Empty();

		/// <summary>
		/// Share of the population left out of the elite pool: ElitePoolSize = PopulationSize × (1
		/// − elitePercentage). With 100 and 0.99 this gives 1, and with 0.5 it gives 50.
		/// </summary>
		private double elitePercentage = 0.99;

		/// <summary>
		/// Holds 1 while Start or StartRaw is running, which makes a second call return
		/// ErrorAlreadyRunning.
		/// </summary>
		private byte runState;

		private GaConfig config;

		/// <summary>
		/// Builds a GaConfig from the arguments, normalizes the active values in working to 0..1,
		/// and drives GeneticAlgorithm until it stops or is aborted. It then copies working into
		/// values for the active entries and returns 0; exceptions pass to the caller.
		/// </summary>
		private int RunCore(ref byte maximize, ref int dimension, double[] values, double[] lower, double[] upper, double[] steps, byte[] active, byte[] types, double[] working, byte[] stateFlags, ref byte convergedFlag, ref byte abortFlag, ref byte pauseFlag, TargetFunctionCallRaw targetFunction, int population, int generationCount, double crossover, double mutation, DataRecord criteria)
		{
			config = new GaConfig();
			config.target_function_call = targetFunction;
			config.Encoding = OperatorPhase.RealValued;
			config.DimensionCount = dimension;
			config.GeneKinds = new ConstraintSpec[config.DimensionCount];
			config.Bounds = new double[config.DimensionCount, 2];
			config.ActiveFlags = active;
			config.CurrentValues = values;
			config.LowerBounds = lower;
			config.UpperBounds = upper;
			config.Steps = steps;
			config.PopulationSize = population;
			config.ElitePoolSize = (int)((double)config.PopulationSize * (1.0 - elitePercentage));
			// When elitePercentage is exactly 1.0 the pool stays at 0. Below that it is at least
			// 1: population 50 with 0.995 gives (int)0.25 = 0, which is raised to 1.
			if (elitePercentage < 1.0)
			{
				config.ElitePoolSize = Math.Max(1, config.ElitePoolSize);
			}
			for (int i = 0; i < config.DimensionCount; i++)
			{
				// Every gene's search range is 0..1; the real range stays in LowerBounds and
				// UpperBounds and is applied when genes are decoded.
				if (active[i] > 0)
				{
					config.GeneKinds[i] = ConstraintSpec.Variable;
					config.Bounds[i, 0] = 0.0;
					config.Bounds[i, 1] = 1.0;
					// For a whole-number step with an elite pool, the lower bound is moved so that
					// the current value lies on the step grid. For example, with lower 0, step 2
					// and value 5, stepCount is 2.5, so the remainder 5 − 2×2 = 1 moves lower to 1
					// and 5 becomes 1 + 2×2.
					if (config.ElitePoolSize > 0 && (int)steps[i] == steps[i])
					{
						double stepCount = (config.CurrentValues[i] - config.LowerBounds[i]) / config.Steps[i];
						if ((int)stepCount != stepCount)
						{
							if (config.CurrentValues[i] - config.LowerBounds[i] > config.Steps[i])
							{
								double distance = config.CurrentValues[i] - config.LowerBounds[i];
								double step = config.Steps[i];
								// Floating remainder of distance over step, carrying the sign of
								// distance.
								double remainder = (Math.Abs(distance) - Math.Abs(step) * Math.Floor(Math.Abs(distance) / Math.Abs(step))) * Math.Sign(distance);
								config.LowerBounds[i] += remainder;
							}
							else
							{
								// When the value lies within one step of the lower bound, for
								// example value 1.5 with lower 0 and step 2, the value itself
								// becomes the new lower bound.
								config.LowerBounds[i] = config.CurrentValues[i];
							}
							// The moved bound is also written into the caller's lower array, so it
							// stays in effect after the run.
							lower[i] = config.LowerBounds[i];
						}
					}
				}
				else
				{
					config.GeneKinds[i] = ConstraintSpec.Fixed;
					config.Bounds[i, 0] = 0.0;
					config.Bounds[i, 1] = 1.0;
				}
			}
			// Exactly one objective, whose direction follows maximize.
			config.ParameterCount = 1;
			config.ObjectiveCount = config.ParameterCount;
			config.ObjectiveSenses = new ChromosomeState[config.ObjectiveCount];
			for (int i = 0; i < config.ObjectiveCount; i++)
			{
				if (maximize > 0)
				{
					config.ObjectiveSenses[i] = ChromosomeState.Maximization;
				}
				else
				{
					config.ObjectiveSenses[i] = ChromosomeState.Minimization;
				}
			}
			// No constraints are configured.
			config.GenomeLength = 0;
			config.ConstraintCount = config.GenomeLength;
			config.TerminationLimit = generationCount;
			config.GenerationGap = 0.9;
			config.GenerationModel = RepairMode.Linear;
			config.GenerationModelParameters = null;
			config.SelectionKind = Category.Tournament;
			config.SelectionParameters = new int[1]
			{
				2
			};
			config.CrossoverRate = crossover;
			config.CrossoverKind = CrossoverKind.Simulated;
			config.CrossoverParameters = new double[2]
			{
				0.5,
				10.0
			};
			config.MutationRate = mutation;
			config.MutationKind = OperatorKind.Gaussian;
			config.MutationParameters = new double[config.DimensionCount];
			for (int i = 0; i < config.DimensionCount; i++)
			{
				// The mutation spread is 5% of each gene's 0..1 range, which is 0.05.
				config.MutationParameters[i] = 0.05 * (config.Bounds[i, 1] - config.Bounds[i, 0]);
			}
			config.ScalingKind = ReplacementKind.Elitist;
			config.ConstraintHandling = ComparisonMode.None;
			config.LocalSearchKind = InitKind.Random;
			config.StopRuleCount = 0;
			// Only enabled checks become stop rules, with best-fitness change placed first and
			// average-fitness change after it; StallGenerations is set only when at least one rule
			// is enabled.
			if (criteria.CheckBestFitnessChange > 0)
			{
				config.StopRuleCount++;
			}
			if (criteria.CheckAvgFitnessChange > 0)
			{
				config.StopRuleCount++;
			}
			if (config.StopRuleCount > 0)
			{
				config.StallGenerations = criteria.Generations;
				config.StopRules = new OptionKind[config.StopRuleCount];
				config.StopLimits = new double[config.StopRuleCount];
				int index = 0;
				if (criteria.CheckBestFitnessChange > 0)
				{
					config.StopRules[index] = OptionKind.Option5;
					config.StopLimits[index] = criteria.MinBestFitnessChange;
					index++;
				}
				if (criteria.CheckAvgFitnessChange > 0)
				{
					config.StopRules[index] = OptionKind.Option6;
					config.StopLimits[index] = criteria.MinAvgFitnessChange;
					index++;
				}
			}
			// Maps each active start value into 0..1: with lower 10, upper 20 and value 15 the
			// result is 0.5. A zero or negative width maps the value to 0.
			for (int i = 0; i < config.DimensionCount; i++)
			{
				if (active[i] > 0)
				{
					if (config.UpperBounds[i] - config.LowerBounds[i] > 0.0)
					{
						working[i] = (working[i] - config.LowerBounds[i]) / (config.UpperBounds[i] - config.LowerBounds[i]);
					}
					else
					{
						working[i] = 0.0;
					}
				}
			}
			// The algorithm receives the configuration by reference and the normalized working
			// vector as its starting point.
			GeneticAlgorithm geneticAlgorithm = new GeneticAlgorithm(ref config, working);
			if (config.Encoding == OperatorPhase.Standard)
			{
				Individual individual = new Individual(ref config);
				individual = geneticAlgorithm.GetBestSolution();
				individual.Evaluate(ref config);
				double best = individual.GetFitness();
				for (int i = 0; i < config.DimensionCount; i++)
				{
					if (active[i] <= 0)
					{
						continue;
					}
					if ((int)config.Steps[i] == config.Steps[i])
					{
						// Discrete decode: the range holds (upper − lower)/step + 1 slots. With
						// lower 0, upper 10, step 2 and gene 0.55, 6 × 0.55 = 3.3 truncates to 3,
						// giving 6. The gene value 1.0 would give 12, which the clamp below limits
						// to 10.
						working[i] = (int)(((config.UpperBounds[i] - config.LowerBounds[i]) / config.Steps[i] + 1.0) * individual.GetGene(i)) * config.Steps[i] + config.LowerBounds[i];
					}
					else
					{
						// Continuous decode is a linear map from 0..1 onto lower..upper.
						working[i] = (config.UpperBounds[i] - config.LowerBounds[i]) * individual.GetGene(i) + config.LowerBounds[i];
					}
					if (working[i] > config.UpperBounds[i])
					{
						working[i] = config.UpperBounds[i];
					}
					if (working[i] < config.LowerBounds[i])
					{
						working[i] = config.LowerBounds[i];
					}
				}
				// Each Step advances one generation and returns false when the algorithm stops;
				// the decoded values change only when a fitness above the best so far appears.
				while (geneticAlgorithm.Step())
				{
					individual = geneticAlgorithm.GetBestSolution();
					individual.Evaluate(ref config);
					double fitness = individual.GetFitness();
					if (fitness > best)
					{
						best = fitness;
						for (int i = 0; i < config.DimensionCount; i++)
						{
							if (active[i] <= 0)
							{
								continue;
							}
							if ((int)config.Steps[i] == config.Steps[i])
							{
								working[i] = (int)(((config.UpperBounds[i] - config.LowerBounds[i]) / config.Steps[i] + 1.0) * individual.GetGene(i)) * config.Steps[i] + config.LowerBounds[i];
							}
							else
							{
								working[i] = (config.UpperBounds[i] - config.LowerBounds[i]) * individual.GetGene(i) + config.LowerBounds[i];
							}
							if (working[i] > config.UpperBounds[i])
							{
								working[i] = config.UpperBounds[i];
							}
							if (working[i] < config.LowerBounds[i])
							{
								working[i] = config.LowerBounds[i];
							}
						}
					}
					// A pause first sets abortFlag to 1 and then waits, so once the pause ends the
					// check below stops the run.
					if (pauseFlag > 0)
					{
						abortFlag = 1;
						while (pauseFlag > 0)
						{
							System.Threading.Thread.Sleep(1000);
						}
					}
					if (abortFlag != 0 || abort != 0)
					{
						break;
					}
				}
			}
			else
			{
				// For other encodings the generations are run back to back without tracking a best
				// individual here.
				while (geneticAlgorithm.StepEncoded())
				{
				}
			}
			// Inactive entries of values are left untouched.
			for (int i = 0; i < config.DimensionCount; i++)
			{
				if (active[i] > 0)
				{
					values[i] = working[i];
				}
			}
			return 0;
		}

		/// <summary>
		/// Clamps the dimension to at least 1 and zeroes every array with every parameter active.
		/// The stopping defaults are 5 generations, both checks off, and thresholds of 1e-5.
		/// </summary>
		public GeneticOptimizer(int dimension)
		{
			dimension = Math.Max(1, dimension);
			capacity = dimension;
			activeDimension = capacity;
			parameters = new double[capacity];
			lowerBounds = new double[capacity];
			upperBounds = new double[capacity];
			gradients = new double[capacity];
			bestValues = new double[capacity];
			activeFlags = new byte[capacity];
			typeFlags = new byte[capacity];
			states = new byte[capacity];
			for (int i = 0; i < capacity; i++)
			{
				parameters[i] = 0.0;
				lowerBounds[i] = 0.0;
				upperBounds[i] = 0.0;
				gradients[i] = 0.0;
				activeFlags[i] = 1;
				typeFlags[i] = 0;
				bestValues[i] = 0.0;
				states[i] = 0;
			}
			stoppingCriteria = new StoppingCriteriaAdapter(this);
			stoppingCriteria.Generations = 5;
			stoppingCriteria.CheckBestFitnessChange = 0;
			stoppingCriteria.MinBestFitnessChange = 1E-05;
			stoppingCriteria.CheckAvgFitnessChange = 0;
			stoppingCriteria.MinAvgFitnessChange = 1E-05;
		}

		~GeneticOptimizer()
		{
			ReleaseResources(false);
		}

		public void Dispose()
		{
			ReleaseResources(true);
		}

		/// <summary>
		/// Only sets the abort flag, so a running loop stops at its next check; the disposed guard
		/// makes later calls do nothing.
		/// </summary>
		protected virtual void ReleaseResources(bool disposing)
		{
			if (!disposed)
			{
				abort = 1;
				disposed = true;
			}
		}

		public int ActiveDimension
		{
			get
			{
				return activeDimension;
			}
			set
			{
				// Only the upper end is capped, so Start's dimension check cannot trip through
				// this setter.
				activeDimension = Math.Min(value, capacity);
			}
		}

		public int Id
		{
			get
			{
				return offset;
			}
			set
			{
				offset = Math.Max(0, value);
			}
		}

		public byte ObjectiveFlag
		{
			get
			{
				return objective;
			}
			set
			{
				objective = value;
			}
		}

		/// <summary>
		/// The array is returned by reference, so callers fill in start values and bounds directly
		/// before calling Start, and read the results from it afterwards.
		/// </summary>
		public double[] Parameters
		{
			get
			{
				return parameters;
			}
		}

		public double[] LowerBounds
		{
			get
			{
				return lowerBounds;
			}
		}

		public double[] UpperBounds
		{
			get
			{
				return upperBounds;
			}
		}

		public double[] Gradients
		{
			get
			{
				return gradients;
			}
		}

		public byte[] ActiveFlags
		{
			get
			{
				return activeFlags;
			}
		}

		public double[] BestValues
		{
			get
			{
				return bestValues;
			}
		}

		public double BestFitness
		{
			get
			{
				return bestFitness;
			}
		}

		/// <summary>
		/// Clamped to 0..1; see the elite pool formula in RunCore.
		/// </summary>
		public double ElitePercentage
		{
			get
			{
				return elitePercentage;
			}
			set
			{
				elitePercentage = value;
				if (elitePercentage < 0.0)
				{
					elitePercentage = 0.0;
				}
				else if (elitePercentage > 1.0)
				{
					elitePercentage = 1.0;
				}
			}
		}

		public byte ConvergedFlag
		{
			get
			{
				return converged;
			}
			set
			{
				converged = value;
			}
		}

		public byte AbortFlag
		{
			get
			{
				return abort;
			}
			set
			{
				abort = value;
			}
		}

		public byte RestartFlag
		{
			get
			{
				return restart;
			}
			set
			{
				restart = value;
			}
		}

		/// <summary>
		/// Adapts the user's delegate, which takes this optimizer, to the parameterless callback
		/// that the GA configuration calls.
		/// </summary>
		private double EvaluateTarget()
		{
			return fitnessFunction(this);
		}

		public TargetFunctionCall FitnessFunction
		{
			get
			{
				return fitnessFunction;
			}
			set
			{
				fitnessFunction = value;
			}
		}

		/// <summary>
		/// Getting the name triggers the lazy primary check. Setting the Messages.Empty() value
		/// clears the name and its flag. Any other value is stored only if the validator returns
		/// something other than Messages.Empty(); otherwise the state is left unchanged.
		/// </summary>
		public string LicenseName
		{
			get
			{
				CheckPrimaryLicense();
				return licenseName;
			}
			set
			{
				if (value == Messages.Empty())
				{
					licenseName = Messages.Empty();
					nameLicensed = false;
					return;
				}
				string text = LicenseValidator.DecryptAndValidate(1, value, ref primaryLicenseData);
				if (text != Messages.Empty())
				{
					licenseName = text;
					nameLicensed = true;
				}
			}
		}

		/// <summary>
		/// Works like LicenseName but with product code 9, and reads through the secondary check.
		/// </summary>
		public string LicenseKey
		{
			get
			{
				CheckSecondaryLicense();
				return licenseKey;
			}
			set
			{
				if (value == Messages.Empty())
				{
					licenseKey = Messages.Empty();
					keyLicensed = false;
					return;
				}
				string text = LicenseValidator.DecryptAndValidate(9, value, ref primaryLicenseData);
				if (text != Messages.Empty())
				{
					licenseKey = text;
					keyLicensed = true;
				}
			}
		}

		/// <summary>
		/// Checks only once: after a success the static flag skips all later checks in the process.
		/// A failure leaves the flag false, so the next call checks again.
		/// </summary>
		private bool CheckPrimaryLicense()
		{
			if (!nameLicensed)
			{
				licenseName = licenseCheck.License(1, primaryLicenseData, HardwareIdentifier.GetIdentifier(1));
				if (licenseName == Messages.Empty())
				{
					return false;
				}
				nameLicensed = true;
				return true;
			}
			return true;
		}

		private bool CheckSecondaryLicense()
		{
			if (!keyLicensed)
			{
				licenseKey = licenseCheck.License(9, secondaryLicenseData, HardwareIdentifier.GetIdentifier(9));
				if (licenseKey == Messages.Empty())
				{
					return false;
				}
				keyLicensed = true;
				return true;
			}
			return true;
		}

		/// <summary>
		/// Forced to be at least 2 and even: 7 becomes 6, 3 becomes 2, and 1 becomes 2.
		/// </summary>
		public int PopulationSize
		{
			get
			{
				return populationSize;
			}
			set
			{
				populationSize = value;
				if (populationSize < 2)
				{
					populationSize = 2;
				}
				if (populationSize % 2 != 0)
				{
					populationSize--;
				}
			}
		}

		public int Generations
		{
			get
			{
				return generations;
			}
			set
			{
				generations = value;
				if (generations < 1)
				{
					generations = 1;
				}
			}
		}

		public double CrossoverRate
		{
			get
			{
				return crossoverRate;
			}
			set
			{
				crossoverRate = value;
				if (crossoverRate < 0.0)
				{
					crossoverRate = 0.0;
				}
				else if (crossoverRate > 1.0)
				{
					crossoverRate = 1.0;
				}
			}
		}

		public double MutationRate
		{
			get
			{
				return mutationRate;
			}
			set
			{
				mutationRate = value;
				if (mutationRate < 0.0)
				{
					mutationRate = 0.0;
				}
				else if (mutationRate > 1.0)
				{
					mutationRate = 1.0;
				}
			}
		}

		/// <summary>
		/// Every set allocates a new PopulationSize × activeDimension array and drops the previous
		/// contents, so set PopulationSize and ActiveDimension first.
		/// </summary>
		public byte StorePopulation
		{
			get
			{
				return storePopulation;
			}
			set
			{
				if (PopulationSize > 0 && activeDimension > 0)
				{
					populationData = new double[PopulationSize, activeDimension];
				}
				storePopulation = value;
			}
		}

		public double[,] PopulationData
		{
			get
			{
				return populationData;
			}
		}

		public IStoppingCriteria StoppingCriteria
		{
			get
			{
				return stoppingCriteria;
			}
		}

		/// <summary>
		/// The checks run in order: license (−1), fitness function, dimension, then already
		/// running. Each parameter is then clamped into its bounds, upper first and then lower, so
		/// lower wins when the bounds cross. The clamped values also become the starting point in
		/// bestValues.
		/// </summary>
		public int Start()
		{
			if (!CheckPrimaryLicense())
			{
				return -1;
			}
			if (fitnessFunction == null)
			{
				return ErrorNoTargetFunction;
			}
			if (activeDimension > capacity)
			{
				return ErrorDimension;
			}
			if (runState == 1)
			{
				return ErrorAlreadyRunning;
			}
			runState = 1;
			for (int i = 0; i < capacity; i++)
			{
				parameters[i] = Math.Min(parameters[i], upperBounds[i]);
				parameters[i] = Math.Max(parameters[i], lowerBounds[i]);
				bestValues[i] = parameters[i];
			}
			try
			{
				// abort and restart are passed by reference as abortFlag and pauseFlag, so within
				// a run AbortFlag and the loop's abort flag are the same field, and a pause leaves
				// AbortFlag at 1.
				int result = RunCore(ref objective, ref activeDimension, parameters, lowerBounds, upperBounds, gradients, activeFlags, typeFlags, bestValues, states, ref converged, ref abort, ref restart, EvaluateTarget, populationSize, generations, crossoverRate, mutationRate, criteriaData);
				if (result == 0)
				{
					// One extra call to the target records the fitness after the run has written
					// its results into parameters.
					bestFitness = EvaluateTarget();
				}
				runState = 0;
				return result;
			}
			catch (ArithmeticException ex)
			{
				runState = 0;
				Console.WriteLine(Messages.ArithmeticErrorFormat(), ex);
				return ErrorArithmetic;
			}
			catch (Exception ex)
			{
				runState = 0;
				Console.WriteLine(Messages.ErrorFormat(), ex);
				return ErrorGeneral;
			}
		}

		public byte RunState
		{
			get
			{
				return runState;
			}
		}

		/// <summary>
		/// Runs like Start but on caller-supplied arrays and callback. The criteria are copied into
		/// criteriaData before the running check, so a rejected call still replaces the stored
		/// criteria. There are no fitness function or dimension checks here.
		/// </summary>
		public int StartRaw(ref byte maximize, ref int dimension, double[] values, double[] lower, double[] upper, double[] steps, byte[] active, byte[] types, double[] working, byte[] stateFlags, ref byte convergedFlag, ref byte abortFlag, ref byte pauseFlag, TargetFunctionCallRaw targetFunction, int population, int generationCount, double crossover, double mutation, IStoppingCriteria criteria)
		{
			if (!CheckPrimaryLicense())
			{
				return -1;
			}
			criteriaData.CheckAvgFitnessChange = criteria.CheckAvgFitnessChange;
			criteriaData.CheckBestFitnessChange = criteria.CheckBestFitnessChange;
			criteriaData.Generations = criteria.Generations;
			criteriaData.MinAvgFitnessChange = criteria.MinAvgFitnessChange;
			criteriaData.MinBestFitnessChange = criteria.MinBestFitnessChange;
			if (runState == 1)
			{
				return ErrorAlreadyRunning;
			}
			runState = 1;
			try
			{
				int result = RunCore(ref maximize, ref dimension, values, lower, upper, steps, active, types, working, stateFlags, ref convergedFlag, ref abortFlag, ref pauseFlag, targetFunction, population, generationCount, crossover, mutation, criteriaData);
				if (result == 0)
				{
					bestFitness = targetFunction();
				}
				runState = 0;
				return result;
			}
			catch (ArithmeticException ex)
			{
				runState = 0;
				Console.WriteLine(Messages.ArithmeticErrorFormat(), ex);
				return ErrorArithmetic;
			}
			catch (Exception ex)
			{
				runState = 0;
				Console.WriteLine(Messages.ErrorFormat(), ex);
				return ErrorGeneral;
			}
		}

		/// <summary>
		/// Passes the license check if either product validates. It then configures rank selection,
		/// blend crossover, a mutation spread of 1%, no step snapping of lower bounds, and an elite
		/// pool equal to the whole population. It runs repeated rounds that escalate on stagnation.
		/// </summary>
		public int StartRaw101(ref byte maximize, ref int dimension, double[] values, double[] lower, double[] upper, double[] steps, byte[] active, byte[] types, double[] working, byte[] stateFlags, ref byte convergedFlag, ref byte abortFlag, ref byte pauseFlag, TargetFunctionCallRaw targetFunction, int population, int generationCount, double crossover, double mutation, IStoppingCriteria criteria)
		{
			if (!nameLicensed)
			{
				if (!CheckSecondaryLicense() && !CheckPrimaryLicense())
				{
					return -1;
				}
			}
			else if (!keyLicensed && !CheckPrimaryLicense() && !CheckSecondaryLicense())
			{
				return -1;
			}
			criteriaData.CheckAvgFitnessChange = criteria.CheckAvgFitnessChange;
			criteriaData.CheckBestFitnessChange = criteria.CheckBestFitnessChange;
			criteriaData.Generations = criteria.Generations;
			criteriaData.MinAvgFitnessChange = criteria.MinAvgFitnessChange;
			criteriaData.MinBestFitnessChange = criteria.MinBestFitnessChange;
			try
			{
				config = new GaConfig();
				config.target_function_call = targetFunction;
				config.Encoding = OperatorPhase.RealValued;
				config.DimensionCount = dimension;
				config.GeneKinds = new ConstraintSpec[config.DimensionCount];
				config.Bounds = new double[config.DimensionCount, 2];
				config.ActiveFlags = active;
				config.CurrentValues = values;
				config.LowerBounds = lower;
				config.UpperBounds = upper;
				config.Steps = steps;
				for (int i = 0; i < config.DimensionCount; i++)
				{
					if (active[i] > 0)
					{
						config.GeneKinds[i] = ConstraintSpec.Variable;
						config.Bounds[i, 0] = 0.0;
						config.Bounds[i, 1] = 1.0;
					}
					else
					{
						config.GeneKinds[i] = ConstraintSpec.Fixed;
						config.Bounds[i, 0] = 0.0;
						config.Bounds[i, 1] = 1.0;
					}
				}
				config.ParameterCount = 1;
				config.ObjectiveCount = config.ParameterCount;
				config.ObjectiveSenses = new ChromosomeState[config.ObjectiveCount];
				for (int i = 0; i < config.ObjectiveCount; i++)
				{
					if (maximize > 0)
					{
						config.ObjectiveSenses[i] = ChromosomeState.Maximization;
					}
					else
					{
						config.ObjectiveSenses[i] = ChromosomeState.Minimization;
					}
				}
				config.GenomeLength = 0;
				config.ConstraintCount = config.GenomeLength;
				config.PopulationSize = population;
				config.TerminationLimit = generationCount;
				config.GenerationGap = 0.9;
				config.GenerationModel = RepairMode.Linear;
				config.GenerationModelParameters = null;
				config.SelectionKind = Category.Rank;
				config.SelectionParameters = new int[1]
				{
					3
				};
				config.CrossoverRate = crossover;
				config.CrossoverKind = CrossoverKind.Blend;
				config.CrossoverParameters = new double[1]
				{
					0.5
				};
				config.MutationRate = mutation;
				config.MutationKind = OperatorKind.Gaussian;
				config.MutationParameters = new double[config.DimensionCount];
				for (int i = 0; i < config.DimensionCount; i++)
				{
					config.MutationParameters[i] = 0.01 * (config.Bounds[i, 1] - config.Bounds[i, 0]);
				}
				config.ScalingKind = ReplacementKind.Elitist;
				config.ConstraintHandling = ComparisonMode.None;
				config.LocalSearchKind = InitKind.Random;
				config.StopRuleCount = 0;
				if (criteria.CheckBestFitnessChange > 0)
				{
					config.StopRuleCount++;
				}
				if (criteria.CheckAvgFitnessChange > 0)
				{
					config.StopRuleCount++;
				}
				if (config.StopRuleCount > 0)
				{
					config.StallGenerations = criteria.Generations;
					config.StopRules = new OptionKind[config.StopRuleCount];
					config.StopLimits = new double[config.StopRuleCount];
					int index = 0;
					if (criteria.CheckBestFitnessChange > 0)
					{
						config.StopRules[index] = OptionKind.Option5;
						config.StopLimits[index] = criteria.MinBestFitnessChange;
						index++;
					}
					if (criteria.CheckAvgFitnessChange > 0)
					{
						config.StopRules[index] = OptionKind.Option6;
						config.StopLimits[index] = criteria.MinAvgFitnessChange;
						index++;
					}
				}
				for (int i = 0; i < config.DimensionCount; i++)
				{
					if (active[i] > 0)
					{
						if (config.UpperBounds[i] - config.LowerBounds[i] > 0.0)
						{
							working[i] = (working[i] - config.LowerBounds[i]) / (config.UpperBounds[i] - config.LowerBounds[i]);
						}
						else
						{
							working[i] = 0.0;
						}
					}
				}
				// Set after normalization and before the algorithm is built, so the algorithm sees
				// the full population as its elite pool.
				config.ElitePoolSize = config.PopulationSize;
				GeneticAlgorithm geneticAlgorithm = new GeneticAlgorithm(ref config, working);
				if (config.Encoding == OperatorPhase.Standard)
				{
					Individual individual = new Individual(ref config);
					// Becomes true after a stagnant round; while it is true, every Step in the
					// next round restarts the algorithm from the best genes in working.
					bool flag = false;
					individual = geneticAlgorithm.GetBestSolution();
					individual.Evaluate(ref config);
					double best = individual.GetFitness();
					double previousBest = best;
					// Each pass is one round: generations run until Step returns false, progress
					// is measured, and the algorithm is reset from working. Rounds continue until
					// an abort flag is set or the stagnation logic breaks out.
					while (abortFlag == 0 && abort == 0)
					{
						if (pauseFlag > 0)
						{
							abortFlag = 1;
							while (pauseFlag > 0)
							{
								System.Threading.Thread.Sleep(1000);
							}
						}
						while (geneticAlgorithm.Step())
						{
							individual = geneticAlgorithm.GetBestSolution();
							individual.Evaluate(ref config);
							double fitness = individual.GetFitness();
							if (fitness > best)
							{
								best = fitness;
								for (int i = 0; i < config.DimensionCount; i++)
								{
									if (active[i] > 0)
									{
										// Unlike RunCore, working keeps the raw 0..1 genes here;
										// they are decoded once after the loop.
										working[i] = individual.GetGene(i);
									}
								}
							}
							if (abortFlag != 0 || abort != 0)
							{
								break;
							}
							if (flag)
							{
								// The generation count is saved and restored around Reset, so the
								// termination limit still counts across restarts.
								int generation = geneticAlgorithm.GetGeneration();
								geneticAlgorithm.Reset(working);
								geneticAlgorithm.SetGeneration(generation);
							}
						}
						// A round counts as stagnant when the relative gain is below 0.25 %. If
						// previousBest is 0, the ratio is NaN or infinite and this branch is not
						// taken.
						if ((best - previousBest) / Math.Abs(previousBest) < 0.0025)
						{
							// With population 100, the first stagnant round sets flag, the second
							// raises the mutation rate to 0.2, and the third ends the loop. When
							// population ≤ 20 and limit ≤ 200, flag is cleared at 0.2, so one more
							// stagnant round sets it again before the loop ends.
							if (config.MutationRate == 0.2 && flag)
							{
								break;
							}
							if (flag)
							{
								config.MutationRate = 0.2;
								if (config.PopulationSize <= 20 && config.TerminationLimit <= 200)
								{
									flag = false;
								}
							}
							else
							{
								flag = true;
							}
						}
						previousBest = best;
						// The next round starts from the best genes found so far.
						geneticAlgorithm.Reset(working);
					}
				}
				for (int i = 0; i < config.DimensionCount; i++)
				{
					if (active[i] > 0)
					{
						// Decodes genes with the same step and linear formulas, and clamps them,
						// as RunCore does.
						if ((int)config.Steps[i] == config.Steps[i])
						{
							values[i] = (int)(((config.UpperBounds[i] - config.LowerBounds[i]) / config.Steps[i] + 1.0) * working[i]) * config.Steps[i] + config.LowerBounds[i];
						}
						else
						{
							values[i] = (config.UpperBounds[i] - config.LowerBounds[i]) * working[i] + config.LowerBounds[i];
						}
						if (values[i] > config.UpperBounds[i])
						{
							values[i] = config.UpperBounds[i];
						}
						if (values[i] < config.LowerBounds[i])
						{
							values[i] = config.LowerBounds[i];
						}
						// working is then given the entry of config.CurrentValues, which was set
						// from values.
						working[i] = config.CurrentValues[i];
					}
				}
				runState = 0;
				return 0;
			}
			catch (ArithmeticException ex)
			{
				runState = 0;
				Console.WriteLine(Messages.ArithmeticErrorFormat(), ex);
				return ErrorArithmetic;
			}
			catch (Exception ex)
			{
				runState = 0;
				Console.WriteLine(Messages.ErrorFormat(), ex);
				return ErrorGeneral;
			}
		}

		/// <summary>
		/// Exposes criteriaData through IStoppingCriteria. Each property reads and writes the
		/// owner's field directly, so settings made through StoppingCriteria are the ones Start
		/// passes to RunCore.
		/// </summary>
		private class StoppingCriteriaAdapter : IStoppingCriteria
		{
			private readonly GeneticOptimizer owner;

			public StoppingCriteriaAdapter(GeneticOptimizer owner)
			{
				this.owner = owner;
			}

			public int Generations
			{
				get
				{
					return owner.criteriaData.Generations;
				}
				set
				{
					owner.criteriaData.Generations = value;
				}
			}

			public byte CheckBestFitnessChange
			{
				get
				{
					return owner.criteriaData.CheckBestFitnessChange;
				}
				set
				{
					owner.criteriaData.CheckBestFitnessChange = value;
				}
			}

			public double MinBestFitnessChange
			{
				get
				{
					return owner.criteriaData.MinBestFitnessChange;
				}
				set
				{
					owner.criteriaData.MinBestFitnessChange = value;
				}
			}

			public byte CheckAvgFitnessChange
			{
				get
				{
					return owner.criteriaData.CheckAvgFitnessChange;
				}
				set
				{
					owner.criteriaData.CheckAvgFitnessChange = value;
				}
			}

			public double MinAvgFitnessChange
			{
				get
				{
					return owner.criteriaData.MinAvgFitnessChange;
				}
				set
				{
					owner.criteriaData.MinAvgFitnessChange = value;
				}
			}
		}
	}
}
